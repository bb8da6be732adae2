/*
 * Builds show and reservation statistics reports in a Unity scene, and for one report it writes
 * contract data for an external PDF tool. The type dropdown picks the report. refresh() records a
 * request. Update() starts the dorefresh coroutine once a second has passed and no run is active.
 * The coroutine loads lists from the shared pcloud object one request at a time: each request
 * subscribes a handler pair to cloud.OnSuccess and OnError, and the handler unsubscribes both and
 * sets a tri-state flag that the coroutine polls. Each report is then computed from those lists,
 * mostly through showstatforthesereservesposs. The text goes to results as rich text, or into
 * basictext for type 16, which the SACEM status forces.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Threading;
using System.Globalization;
using System.Text.RegularExpressions;

public class stats2 : MonoBehaviour
{
    /// <summary>
    /// Main output field, filled with rich-text color tags. oncopy strips the tags before copying
    /// it to the clipboard.
    /// </summary>
    public TMP_InputField results;
    /// <summary>
    /// Plain-text buffer used only by type 16. dorefresh clears it at the start of each run and
    /// copies it into resultsbasictext at the end.
    /// </summary>
    string basictext;
    public TMP_InputField resultsbasictext;
    public GameObject backbutton;
    public GameObject copybutton;
    public InputField showfilter;
    public InputField roomfilter;
    public InputField startdatefilter;
    public InputField enddatefilter;
    /// <summary>
    /// Selects the report. Values used below: 3 transactions, 7 daily totals, 2 payment methods,
    /// 4/8/9 per-person roles (9 also builds contracts), and 1, 5, 6 and 10–14 priced show reports
    /// with different parts hidden. 16 is the plain-text SACEM report.
    /// </summary>
    public TMP_Dropdown type;
    /// <summary>
    /// Debounce state shared by refresh() and Update(). pleaserefresh marks a pending request,
    /// pleaserefreshtime is its tick count, and inrefresh stays true while a dorefresh coroutine
    /// runs, so two runs never overlap.
    /// </summary>
    bool pleaserefresh = false;
    int pleaserefreshtime = 0;
    bool inrefresh = false;
    /// <summary>
    /// Shared data source. Its p_shows, p_rooms, p_users, p_reserves, p_pms and p_journaux lists
    /// are filled by the parse calls in the handlers below and read everywhere in the reports.
    /// </summary>
    public pcloud cloud;
    /// <summary>
    /// Lists one option per company whose first contract field is filled, as seven fields joined by
    /// ';'. Type 9 splits the selected caption back into those seven fields.
    /// </summary>
    public TMP_Dropdown ddemetteurcontrat;

    /// <summary>
    /// Field bag for one contract. Its public fields are written as JSON to a temp file and passed
    /// to the external PDF tool. type chooses the template: 0 for the "Comédien" template, anything
    /// else for the other one.
    /// </summary>
    class topdf
    {
        public int type;
        public string DATEENGAGEMENT;
        public string DATEDUJOUR;
        public string LISTENOMSPECTACLESAVECNUMEROOBJETS;
        public string DATEDEBUTCONTRAT;
        public string DATEFINCONTRAT;
        public string LISTELIEUXREPRESENTATION;
        public string LISTECACHETETMONTANT;
        public string TOTALCACHETETMONTANT;
        public string TOTALHEURESPARMOIS;
        public string LISTESEMAINESAVECHEURES;
        public string INFOCONTRAT1;
        public string INFOCONTRAT2;
        public string INFOCONTRAT3;
        public string INFOCONTRAT4;
        public string INFOCONTRAT5;
        public string INFOCONTRAT6;
        public string INFOCONTRAT7;
    }

    /// <summary>
    /// Per-person total for type 9. showids and heurespershows are parallel lists, one entry per
    /// show worked, so any reordering must move both at the same index. totalcachets and
    /// totalheures are running sums of the same entries.
    /// </summary>
    class contrat
    {
        public int type;
        public int peopleid;
        public List<int> showids;
        public double totalcachets;
        public double totalheures;
        public List<double> heurespershows;
    }

    /// <summary>
    /// Validates the date filters and schedules a refresh. It does not run the report; Update()
    /// starts it after the one-second debounce.
    /// </summary>
    public void refresh()
    {
        // The company dropdown is shown only for the two types that can use it.
        ddemetteurcontrat.gameObject.SetActive(type.value == 0 || type.value==9);

        // TryParse leaves DateTime.MinValue (year 1) when the text fails to parse. The year checks
        // below therefore also reset an empty or unreadable field.
        DateTime a;
        DateTime.TryParse(startdatefilter.text, out a);

        DateTime b;
        DateTime.TryParse(enddatefilter.text, out b);

        // Under the SACEM status the range is clamped. A start or end before 2025 is moved to the
        // first day of 2025, and an end later than now becomes now. The end check runs on the
        // originally parsed value, so if the 2025 rewrite happens the field text may change twice.
        if (pcloud.checkstatus(login.loginstatus, "SACEM"))
        {
            if (a.Year < 2025)
            {
                startdatefilter.text = "1/1/2025 00:00:00";
            }
            if (b.Year < 2025)
            {
                enddatefilter.text = "1/1/2025 23:59:59";
            }
            if (b > DateTime.Now)
            {
                enddatefilter.text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        // Only records the request time. Repeated calls within a second keep pushing the start
        // back, because Update waits until 1000 ms have passed since the latest call.
        pleaserefresh = true;
        pleaserefreshtime = Environment.TickCount;
    }

    /// <summary>
    /// Under SACEM, hides copy, back and the type selector and forces type 16. It then fills the
    /// filters with today from 00:00:00 to 23:59:59 in fr-FR format and schedules the first
    /// refresh.
    /// </summary>
    void Start()
    {
        if (pcloud.checkstatus(login.loginstatus, "SACEM"))
        {
            copybutton.SetActive(false);
            backbutton.SetActive(false);
            type.gameObject.SetActive(false);
            type.value = 16;
        }

        // The null check on startdatefilter also guards enddatefilter, which is used without its
        // own check.
        if (startdatefilter != null)
        {
            var d = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            startdatefilter.text = d.ToString(CultureInfo.CreateSpecificCulture("fr-FR"));

            d = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            enddatefilter.text = d.ToString(CultureInfo.CreateSpecificCulture("fr-FR"));

            refresh();
        }
    }

    /// <summary>
    /// Success handler for the show request. Every handler pair below follows the same pattern:
    /// unsubscribe both events so the next request on the shared cloud events does not run this
    /// handler again, parse the reply into cloud, then set the flag to 1 (error handlers set -1).
    /// dorefresh waits on that flag.
    /// </summary>
    public void ongsok(string s)
    {
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        cloud.parseshows(s);
        cloud.sortshowbydate();
        getshowok = 1;
    }
    public void ongserr(string s)
    {
        Debug.LogError("ongserr:"+s);
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        getshowok = -1;
    }

    /// <summary>
    /// Parses companies and rebuilds the contract-issuer dropdown. Companies with an empty first
    /// contract field are left out. When any option exists, the first one is selected and shown in
    /// the caption, because type 9 reads captionText, not the value.
    /// </summary>
    public void ongcok(string s)
    {
        cloud.OnSuccess -= ongcok;
        cloud.OnError -= ongcerr;
        cloud.parsecompanies(s);

        ddemetteurcontrat.options = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < cloud.p_companies.Count; i++)
        {
            if (cloud.p_companies[i].infocontrat1 != null && cloud.p_companies[i].infocontrat1.Length > 0)
            {
                // The seven fields are joined with ';' in a fixed order. Type 9 reads them back by
                // position 0–6 and needs at least seven parts.
                ddemetteurcontrat.options.Add(new TMP_Dropdown.OptionData(cloud.p_companies[i].infocontrat1 + ";" + cloud.p_companies[i].infocontrat2 + ";" + cloud.p_companies[i].infocontrat3 + ";" + cloud.p_companies[i].infocontrat4 + ";" + cloud.p_companies[i].infocontrat5 + ";" + cloud.p_companies[i].infocontrat6 + ";" + cloud.p_companies[i].infocontrat7));
            }
        }
        if (ddemetteurcontrat.options.Count > 0)
        {
            ddemetteurcontrat.captionText.text = ddemetteurcontrat.options[0].text;
            ddemetteurcontrat.value = 0;
        }

        getcompanyok = 1;
    }
    public void ongcerr(string s)
    {
        Debug.LogError("ongcerr:" + s);
        cloud.OnSuccess -= ongcok;
        cloud.OnError -= ongcerr;
        getcompanyok = -1;
    }

    /// <summary>
    /// The second argument to parsereserves is the same flag the type 7 and batch requests use.
    /// These requests are sent several times per run, once per batch, into a list that was emptied
    /// beforehand.
    /// </summary>
    public void ongrok(string s)
    {
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        cloud.parsereserves(s, true);
        getresok = 1;
    }
    public void ongrerr(string s)
    {
        Debug.LogError("ongrerr: " + s);
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        getresok = -1;
    }

    public void ongrook(string s)
    {
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        cloud.parserooms(s);
        getroomsok = 1;
    }
    public void ongroerr(string s)
    {
        Debug.LogError("ongroerr:" + s);
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        getroomsok = -1;
    }

    public void ongscok(string s)
    {
        cloud.OnSuccess -= ongscok;
        cloud.OnError -= ongscerr;
        cloud.parsesc(s);
        getscok = 1;
    }
    public void ongscerr(string s)
    {
        Debug.LogError("ongscerr:" + s);
        cloud.OnSuccess -= ongscok;
        cloud.OnError -= ongscerr;
        getscok = -1;
    }

    /// <summary>
    /// Here the reply is parsed before unsubscribing; the other handlers unsubscribe first. The
    /// flag is only set after both steps.
    /// </summary>
    public void ongpmok(string s)
    {
        cloud.parsepms(s);
        cloud.OnSuccess -= ongpmok;
        cloud.OnError -= ongpmerr;
        getgpmok = 1;
    }
    public void ongpmerr(string s)
    {
        Debug.LogError("ongpmerr:" + s);
        cloud.OnSuccess -= ongpmok;
        cloud.OnError -= ongpmerr;
        getgpmok = -1;
    }

    public void ongpok(string s)
    {
        cloud.parseusers(s);
        cloud.OnSuccess -= ongpok;
        cloud.OnError -= ongperr;
        getpeoplesok = 1;
    }
    public void ongperr(string s)
    {
        Debug.LogError("ongperr:" + s);
        cloud.OnSuccess -= ongpok;
        cloud.OnError -= ongperr;
        getpeoplesok = -1;
    }

    public void ongtook(string s)
    {
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        cloud.parsejournaux(s);
        gettok = 1;
    }
    public void ongtoerr(string s)
    {
        Debug.LogError("ongtoerr:" + s);
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        gettok = -1;
    }

    /// <summary>
    /// Fits a string to exactly length characters for the aligned columns of types 8 and 9. Longer
    /// text is cut and shorter text is padded with spaces on the right. Example: paded("Hamlet",
    /// 10) gives "Hamlet" plus four spaces; paded("Hamlet", 3) gives "Ham".
    /// </summary>
    string paded(string s, int length)
    {
        if (s.Length > length)
        {
            return s.Substring(0, length);
        }
        while (s.Length < length)
        {
            s = s + " ";
        }
        return s;
    }

    /// <summary>
    /// Tri-state completion flags, one per request kind. 0 means pending, 1 means parsed, -1 means
    /// failed. dorefresh sets a flag to 0 before each request and waits until it is non-zero.
    /// </summary>
    int getshowok = 0;
    int getcompanyok = 0;
    int getresok = 0;
    int getroomsok = 0;
    int getpeoplesok = 0;
    int getscok = 0;
    int getgpmok = 0;
    int gettok = 0;

    public GameObject suivicaisse;
    public GameObject validatecaisse;

    /// <summary>
    /// Runs one report. It loads the reference lists in a fixed order: cash follow-up, rooms,
    /// users, shows, then companies if none are cached. It then branches on type.value. Every exit
    /// path sets inrefresh back to false, otherwise Update would never start another run.
    /// </summary>
    IEnumerator dorefresh()
    {
        if (pcloud.checkstatus(login.loginstatus, "SACEM"))
        {
            results.gameObject.SetActive(false);
            resultsbasictext.gameObject.SetActive(true);
            type.gameObject.SetActive(false);
            type.value = 16;
        }
        // Sets the thread culture to fr-FR so later default ToString calls use French formats in
        // the report text and contract fields. Examples are decimal commas in double concatenation
        // and ToShortDateString.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");

        suivicaisse.SetActive(false);
        validatecaisse.SetActive(false);

        // The open bounds are MinValue and MaxValue. An empty field, or text that fails to parse
        // in fr-FR, leaves the bound open, so the filters below accept every date on that side.
        DateTime startdate = DateTime.MinValue;
        if (startdatefilter.text.Length > 0)
        {
            try
            {
                startdate = DateTime.Parse(startdatefilter.text, CultureInfo.CreateSpecificCulture("fr-FR"));
            }
            catch(Exception e)
            {

            }
        }
        DateTime enddate = DateTime.MaxValue;
        if (enddatefilter.text.Length > 0)
        {
            try
            {
                enddate = DateTime.Parse(enddatefilter.text, CultureInfo.CreateSpecificCulture("fr-FR"));
            }
            catch (Exception e)
            {

            }
        }

        // Shows a progress text in the field that will hold the result. Type 16 writes into
        // resultsbasictext; the other types write into results.
        basictext = "";
        if (type.value == 16)
        {
            resultsbasictext.text = "En cours...";
        }
        else
        {
            results.text = "En cours...";
        }

        // Each load uses the same pattern. Subscribe the handler pair and reset the flag. The
        // first WaitUntil calls the request every frame until it returns a non-negative value,
        // meaning it was accepted. The second WaitUntil waits for the handler to set the flag.
        cloud.OnSuccess += ongscok;
        cloud.OnError += ongscerr;
        getscok = 0;
        yield return new WaitUntil(() =>
        {
            return cloud.getsc(login.loginowner)>=0;
        });
        yield return new WaitUntil(() =>
        {
            return getscok != 0;
        });
        // A failed load ends the run with a message. inrefresh is cleared before yield break so a
        // later refresh can start.
        if (getscok<0)
        {
            results.text = "Erreur à la récupération de la liste de suivi caisse";
            Debug.LogError("Erreur à la récupération de la liste de suivi caisse");
            inrefresh = false;
            yield break;
        }

        cloud.OnSuccess += ongrook;
        cloud.OnError += ongroerr;
        getroomsok = 0;
        yield return new WaitUntil(() =>
        {
            return cloud.getrooms(login.loginowner, true) >= 0;
        });
        yield return new WaitUntil(() =>
        {
            return getroomsok != 0;
        });
        if (getroomsok < 0)
        {
            results.text = "Erreur à la récupération de la liste des salles";
            Debug.LogError("Erreur à la récupération de la liste des salles");
            inrefresh = false;
            yield break;
        }

        cloud.OnSuccess += ongpok;
        cloud.OnError += ongperr;
        getpeoplesok = 0;
        yield return new WaitUntil(() =>
        {
            return cloud.getusers(login.loginowner) >= 0;
        });
        yield return new WaitUntil(() =>
        {
            return getpeoplesok != 0;
        });
        if (getpeoplesok < 0)
        {
            results.text = "Erreur à la récupération de la liste des équipiers";
            Debug.LogError("Erreur à la récupération de la liste des équipiers");
            inrefresh = false;
            yield break;
        }

        cloud.OnSuccess += ongsok;
        cloud.OnError += ongserr;
        getshowok = 0;
        yield return new WaitUntil(() =>
        {
            return cloud.getshows(login.loginowner, true)>=0;
        });
        yield return new WaitUntil(() =>
        {
            return getshowok!=0;
        });
        if (getshowok < 0)
        {
            results.text = "Erreur à la récupération de la liste des spectacles";
            Debug.LogError("Erreur à la récupération de la liste des spectacles");
            inrefresh = false;
            yield break;
        }

        // Companies are fetched only while the cached list is empty, so the issuer dropdown built
        // in ongcok keeps its choices across runs.
        if (cloud.p_companies.Count == 0)
        {
            cloud.OnSuccess += ongcok;
            cloud.OnError += ongcerr;
            getcompanyok = 0;
            yield return new WaitUntil(() =>
            {
                return cloud.getcompanies(login.loginowner) >= 0;
            });
            yield return new WaitUntil(() =>
            {
                return getcompanyok != 0;
            });
            if (getcompanyok < 0)
            {
                results.text = "Erreur à la récupération de la liste des compagnies";
                Debug.LogError("Erreur à la récupération de la liste des compagnies");
                inrefresh = false;
                yield break;
            }
        }

        // Type 3 lists cash journal entries whose timestamp lies within the range, both bounds
        // included. It appends one line per entry under the progress text and ends the run without
        // loading reservations.
        if (type.value == 3)
        {
            cloud.OnSuccess += ongtook;
            cloud.OnError += ongtoerr;
            gettok = 0;
            yield return new WaitUntil(() =>
            {
                return cloud.gettransactions(login.loginowner, true)>=0;
            });
            yield return new WaitUntil(() =>
            {
                return gettok != 0;
            });
            if (gettok < 0)
            {
                results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
                Debug.LogError("Erreur à la récupération de la liste des transactions");
                results.text += "\n<color=#ff0000ff>Terminé avec erreur</color>";
            }
            else
            {
                for (int i = 0; i < cloud.p_journaux.Count; i++)
                {
                    if (cloud.p_journaux[i].timestamp < startdate)
                    {
                        continue;
                    }
                    if (cloud.p_journaux[i].timestamp > enddate)
                    {
                        continue;
                    }

                    results.text += "\nid=" + cloud.p_journaux[i].id + " date&heure=" + cloud.p_journaux[i].timestamp.ToString(CultureInfo.CreateSpecificCulture("fr-FR")) + " ht=" + cloud.p_journaux[i].ht + " %tva=" + cloud.p_journaux[i].ttva + " tva=" + cloud.p_journaux[i].tva + " ttc=" + cloud.p_journaux[i].ttc + " paiement=" + cloud.p_journaux[i].mp + " spectacle=" + cloud.p_journaux[i].spectacle+" raison="+cloud.p_journaux[i].reason;
                }
            }
            inrefresh = false;
            yield break;
        }

        // showids accumulates an "showid IN (...)" filter clause, for example "showid IN
        // (12,15,40)". showposs and showidss collect the matching shows' list positions and ids in
        // the same order.
        string showids = "";
        List<int> showposs = new List<int>();
        List<int> showidss = new List<int>();

        // Grand totals summed over all selected shows and printed after the per-show sections. The
        // two lists pair each VAT rate with its VAT amount at the same index.
        double bigtotalafacturer = 0;
        double bigtotalht = 0;
        double bigtotalttc = 0;
        double bigtotaltva = 0;
        double bigtotaldroitsdauteur = 0;
        double bigtotalastpcnv = 0;
        int bigtotalnbplaces = 0;
        List<double> _bigtotalttva = new List<double>();
        List<double> _bigtotaltva = new List<double>();
        int bigtotalnbrepas = 0;
        int bigtotalnbboissons = 0;
        double bigtotalrepasttc = 0;
        double bigtotalboissonsttc = 0;

        if (type.value == 16)
        {
            results.gameObject.SetActive(false);
            resultsbasictext.gameObject.SetActive(true);
        }

        // Type 7 gives daily takings and seat counts. The range is widened to whole days, from the
        // start day's midnight to the end day's 23:59:59, and reservations are fetched by date in
        // one request instead of by show batches.
        if (type.value == 7)
        {
            DateTime startcountdate = new DateTime(startdate.Year, startdate.Month, startdate.Day, 0, 0, 0);
            DateTime enddate2 = new DateTime(enddate.Year, enddate.Month, enddate.Day, 23, 59, 59);

            showids = "";
            // Shows are filtered only when a name or room filter is set. The two filters are
            // combined, and each is a case-insensitive substring match. With no filter the date
            // clause alone selects reservations.
            if (showfilter.text.Length > 0 || roomfilter.text.Length>0)
            {
                for (int i = 0; i < cloud.p_shows.Count; i++)
                {
                    if (showfilter.text.Length > 0)
                    {
                        if (cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            continue;
                        }
                    }
                    if (roomfilter.text.Length > 0)
                    {
                        if (cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            continue;
                        }
                    }

                    showidss.Add(cloud.p_shows[i].id);
                    showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));

                    if (showids.Length == 0)
                    {
                        showids = "showid IN (";
                    }
                    else
                    {
                        showids += ",";
                    }
                    showids += cloud.p_shows[i].id;
                }
                // Any filter that matches no show ends type 7 here, before a reservation request
                // that would ask for an empty IN list.
                if (showidss.Count == 0)
                {
                    results.text += "\nAucun résultat!";
                    inrefresh = false;
                    yield break;
                }
                showids += ")";
            }

            // The reservation list is emptied before the request, so the day loop only sees this
            // run's reply.
            cloud.p_reserves = new();
            cloud.OnSuccess += ongrok;
            cloud.OnError += ongrerr;
            getresok = 0;
            // Date literals are built from unpadded components, so midnight on the fifth day of a
            // month ends in "-5 0:0:0". The resulting clause is date>=start AND date<=end, plus
            // the show clause when one was built.
            string startdatetimeformat = "'" + startcountdate.Year + "-" + startcountdate.Month + "-" + startcountdate.Day + " " + startcountdate.Hour + ":" + startcountdate.Minute + ":" + startcountdate.Second + "'";
            string enddatetimeformat = "'" + enddate2.Year + "-" + enddate2.Month + "-" + enddate2.Day + " " + enddate2.Hour + ":" + enddate2.Minute + ":" + enddate2.Second + "'";
            string where = "date>=" + startdatetimeformat + " AND date<=" + enddatetimeformat;
            if (showids.Length>0)
            {
                where += " AND " + showids;
            }
            yield return new WaitUntil(() =>
            {
                return cloud.getreserves2(where, login.loginowner, true) >= 0;
            });
            yield return new WaitUntil(() =>
            {
                return getresok != 0;
            });
            if (getresok < 0)
            {
                Debug.LogError("Erreur à la récupération de la liste des réservations");
            }
            else
            {
                // Type 7 walks one 24-hour window at a time from the start day's midnight,
                // printing a line per day and a grand total. A cleared date walks from the first
                // or up to the last reservation loaded.
                if (enddate == DateTime.MaxValue)
                {
                    enddate = cloud.p_reserves.Count > 0 ? cloud.p_reserves.Max(r => r.date) : startcountdate;
                }
                if (startdate == DateTime.MinValue)
                {
                    startcountdate = cloud.p_reserves.Count > 0 ? cloud.p_reserves.Min(r => r.date).Date : enddate;
                }
                // enddate2 is the exclusive end of the current 24-hour window; startcountdate is
                // its inclusive start. Both advance by one day per iteration, so each reservation
                // falls in exactly one window.
                enddate2 = startcountdate + new TimeSpan(24, 0, 0);
                while (startcountdate < enddate)
                {
                    int nbplaces = 0;
                    double amount = 0;
                    List<int> reserveposs = new();
                    List<uint> totalnbs = new();
                    List<double> totalamounts = new();
                    // The totals start with three zero slots, matching the place, meal and drink
                    // categories that the other reports read from indexes 0, 1 and 2.
                    for (int j = 0; j < 3; j++)
                    {
                        totalamounts.Add(0);
                    }
                    for (int j = 0; j < 3; j++)
                    {
                        totalnbs.Add(0);
                    }
                    // The day's category layout is the longest of its reservations' rooms.
                    string[] catandcaps_2 = new string[0];
                    for (int n = 0; n < cloud.p_reserves.Count; n++)
                    {
                        if (cloud.p_reserves[n].date < startcountdate)
                        {
                            continue;
                        }
                        if (cloud.p_reserves[n].date >= enddate2)
                        {
                            continue;
                        }

                        // Stores the reservation's position found by id, because
                        // showstatforthesereservesposs indexes cloud.p_reserves by position.
                        reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[n].id));
                        string[] catandcaps_n = reservelist.getcapacity(cloud, cloud.p_reserves[n].showid).Split(';');
                        if (catandcaps_n.Length > catandcaps_2.Length)
                        {
                            catandcaps_2 = catandcaps_n;
                        }
                    }
                    double totaltva = 0;
                    double totalttc = 0;
                    double afacturerpartage50 = 0;
                    double totalht = 0;
                    List<double> _ttva = new List<double>();
                    List<double> tva = new List<double>();
                    double droitsd = 0;
                    double astpcnv = 0;
                    if (reserveposs.Count > 0)
                    {
                        // A day with no reservations skips the pricing call and prints zero amount
                        // and zero places. Only TTC and the first category's count are used here;
                        // the call's text is discarded.
                        showstatforthesereservesposs(ref _ttva, ref tva, out totaltva, out totalttc, out afacturerpartage50, out totalht, reserveposs, ref totalnbs, ref totalamounts, catandcaps_2, out droitsd, out astpcnv, false, 0, 0, false, 0, 0);
                    }
                    amount += totalttc;
                    nbplaces += (int)totalnbs[0];

                    bigtotalttc += amount;
                    bigtotalnbplaces += nbplaces;

                    if (type.value != 10 && type.value!=11)
                    {
                        results.text += "\n<color=black>" + startcountdate.ToString("D");
                        results.text += " Montant TTC=" + amount.ToString() + ", Nb places=" + nbplaces.ToString();
                        results.text += "</color>";
                    }

                    startcountdate += new TimeSpan(24, 0, 0);
                    enddate2 += new TimeSpan(24, 0, 0);
                }
                if (type.value != 10 && type.value != 11)
                {
                    results.text += "\n<color=blue>Total: ";
                    results.text += " Montant TTC=" + bigtotalttc.ToString() + ", Nb places=" + bigtotalnbplaces.ToString();
                    results.text += "</color>";
                }
            }
            inrefresh = false;
            yield break;
        }

        // contrats collects one entry per person for type 9. seenshowids keeps a show from being
        // counted twice when it appears more than once in cloud.p_shows.
        List<contrat> contrats = new List<contrat>();
        List<int> seenshowids = new List<int>();

        cloud.p_reserves = new();
        // Reservations are requested per batch of at most 20 show ids. Each batch is sent as soon
        // as it fills, inside the loop. Example: 45 matching shows give batches of 20, 20 and 5,
        // and the last one is sent after the loop.
        int maxshowperrequest = 20;
        uint count = 0;
        for (int i = 0; i < cloud.p_shows.Count; i++)
        {
            // Only the listed types apply the date range and the cachet status rules; any other
            // value keeps every show that passes the name, room and duplicate checks. Types 13 and
            // 16 keep shows whose status contains "cachet", and type 14 keeps the others.
            if (type.value == 0 || type.value == 1 || type.value == 2 || type.value == 4 || type.value == 5 || type.value == 6 || type.value == 8 || type.value == 9 || type.value == 10 || type.value == 11 || type.value == 12 || type.value == 13 || type.value == 14 || type.value == 16)
            {
                if ((type.value == 13 || type.value == 16) && cloud.p_shows[i].status.IndexOf("cachet") < 0)
                {
                    continue;
                }
                if (type.value == 14 && cloud.p_shows[i].status.IndexOf("cachet") >= 0)
                {
                    continue;
                }
                if (cloud.p_shows[i].dt < startdate)
                {
                    continue;
                }
                if (cloud.p_shows[i].dt > enddate)
                {
                    continue;
                }
            }
            if (showfilter.text.Length > 0)
            {
                if (cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
            }
            if (roomfilter.text.Length > 0)
            {
                if (cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
            }
            if (seenshowids.Contains(cloud.p_shows[i].id))
            {
                continue;
            }

            seenshowids.Add(cloud.p_shows[i].id);
            showidss.Add(cloud.p_shows[i].id);
            showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));

            if (showids.Length == 0)
            {
                showids = "showid IN (";
            }
            else
            {
                showids += ",";
            }
            showids += cloud.p_shows[i].id;

            // When a batch fills, the IN list is closed and sent. On success the counter and
            // clause restart empty for the next batch. On failure the loop stops with getresok
            // negative, and the error is logged after the loop.
            if (++count >= maxshowperrequest)
            {
                showids += ")";
                cloud.OnSuccess += ongrok;
                cloud.OnError += ongrerr;
                getresok = 0;
                yield return new WaitUntil(() =>
                {
                    return cloud.getreserves2(showids, login.loginowner, true) >= 0;
                });
                yield return new WaitUntil(() =>
                {
                    return getresok != 0;
                });
                if (getresok < 0)
                {
                    Debug.LogError("Erreur à la récupération de la liste des réservations");
                    break;
                }
                else
                {
                    count = 0;
                    showids = "";
                }
            }
        }
        if (type.value == 0 || showidss.Count == 0)
        {
            if (type.value == 16)
            {
                resultsbasictext.text += "\nAucun résultat!";
            }
            else
            {
                results.text += "\nAucun résultat!";
            }
            inrefresh = false;
            yield break;
        }
        // Sends the final partial batch, closing the IN list opened by the loop. When the last
        // batch was exactly 20, showids is empty here and no extra request is made; when a full
        // batch failed, count is still 20 and nothing more is sent.
        if (showids.Length > 0 && count < maxshowperrequest)
        {
            showids += ")";
            cloud.OnSuccess += ongrok;
            cloud.OnError += ongrerr;
            getresok = 0;
            yield return new WaitUntil(() =>
            {
                return cloud.getreserves2(showids, login.loginowner, true) >= 0;
            });
            yield return new WaitUntil(() =>
            {
                return getresok != 0;
            });
        }
        else if(showids.Length==0)
        {
            getresok=1;
        }
        if (getresok < 0)
        {
            Debug.LogError("Erreur à la récupération de la liste des réservations");
        }
        else
        {
            // Types 4, 8 and 9 first gather the distinct people who appear on the selected shows.
            // The outer list follows the order in which each person is first met, and each person
            // then gets a section that lists their shows.
            if (type.value == 4 || type.value == 8 || type.value == 9)
            {
                List<int> userids = new List<int>();
                List<int> userposs = new List<int>();
                for (int i = 0; i < showposs.Count; i++)
                {
                    int showpos = showposs[i];
                    if (cloud.p_shows[showpos].peoples.Length == 0)
                    {
                        continue;
                    }
                    // The people field holds ';'-separated entries of ':'-separated fields. Field
                    // 0 is the user id, 1 the role code, 2 the amount shown in type 4, and 3 the
                    // role label compared with "Comédien". Entries with fewer than five fields,
                    // unknown users or unparsable roles are skipped.
                    string[] sg = cloud.p_shows[showpos].peoples.Split(';');
                    foreach (string s in sg)
                    {
                        string[] a = s.Split(':');
                        if (a.Length < 5)
                        {
                            continue;
                        }

                        if (int.TryParse(a[0], out int userid))
                        {
                            int userpos = cloud.getuserposfromid(userid);
                            if (userpos < 0 || userpos >= cloud.p_users.Count)
                            {
                                continue;
                            }
                            int roleid;
                            if (!int.TryParse(a[1], out roleid))
                            {
                                continue;
                            }
                            // Role code 3 and codes above 10 are excluded, so those people get no
                            // section.
                            if (roleid != 0 && roleid != 1 && roleid != 2 && roleid != 4 && roleid != 5 && roleid != 6 && roleid != 7 && roleid != 8 && roleid != 9 && roleid != 10)
                            {
                                continue;
                            }
                            if (!userids.Contains(userid))
                            {
                                userids.Add(userid);
                            }
                        }
                    }
                }
                for (int i = 0; i < userids.Count; i++)
                {
                    double tht = 0;
                    double amount = 0;

                    // The last day a person's show was counted. Roles 6 and 8 grant hours only to
                    // the first show of each calendar day, compared with the previous counted show
                    // in list order. For example, two role-6 shows on the same day give 4 hours
                    // and then 0.
                    int lastday = -1;
                    int lastmonth = -1;
                    int lastyear = -1;

                    int userpos = cloud.getuserposfromid(userids[i]);
                    // Types 8 and 9 print plain aligned columns; type 4 prints colored lines.
                    if (type.value == 8 || type.value == 9)
                    {
                        results.text += "\n\n" + (i + 1) + " " + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname;
                    }
                    else
                    {
                        results.text += "\n\n<color=black>" + (i + 1) + " " + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + "</color>";
                    }
                    for (int j = 0; j < showposs.Count; j++)
                    {
                        int showpos = showposs[j];
                        if (cloud.p_shows[showpos].peoples.Length == 0)
                        {
                            continue;
                        }
                        string[] sg = cloud.p_shows[showpos].peoples.Split(';');
                        foreach (string s in sg)
                        {
                            string[] a2 = s.Split(':');
                            if (a2.Length < 5)
                            {
                                continue;
                            }

                            if (int.TryParse(a2[0], out int userid))
                            {
                                if (userid == userids[i])
                                {
                                    // Type 4 prints the show with its date and then one line for
                                    // the person's role and amount. Codes 0 and 5 are percentages,
                                    // 1 is a flat fee, 4 is grouped with the previous cachet, and
                                    // the others are cachets.
                                    if (type.value == 4)
                                    {
                                        results.text += "\n<color=blue>" + cloud.p_shows[showpos].showname + " " + cloud.p_shows[showpos].dt.ToString(CultureInfo.CreateSpecificCulture("FR-fr")) + "</color>";
                                        int posuser = cloud.getuserposfromid(userid);

                                        if (posuser < 0 || posuser >= cloud.p_users.Count)
                                        {

                                        }
                                        else
                                        {
                                            int roleid;
                                            if (int.TryParse(a2[1], out roleid))
                                            {
                                                if (roleid == 0)
                                                {
                                                    results.text += "\n<color=purple>%(" + a2[2] + ")</color>";
                                                }
                                                if (roleid == 1)
                                                {
                                                    results.text += "\n<color=purple>Forfait " + a2[2] + "€</color>";
                                                }
                                                if (roleid == 2 || roleid == 10)
                                                {
                                                    results.text += "\n<color=purple>Cachet " + a2[2] + "€</color>";
                                                }
                                                if (roleid == 4)
                                                {
                                                    results.text += "\n<color=purple>Groupé avec cachet précédent " + a2[2] + "€</color>";
                                                }
                                                if (roleid == 5)
                                                {
                                                    results.text += "\n<color=purple>%(" + a2[2] + ")</color>";
                                                }
                                                if (roleid == 6)
                                                {
                                                    results.text += "\n<color=purple>Cachet " + a2[2] + "€</color>";
                                                }
                                                if (roleid == 7)
                                                {
                                                    results.text += "\n<color=purple>Cachet " + a2[2] + "€</color>";
                                                }
                                                if (roleid == 8)
                                                {
                                                    results.text += "\n<color=purple>Cachet " + a2[2] + "€</color>";
                                                }
                                                if (roleid == 9)
                                                {
                                                    results.text += "\n<color=purple>Cachet " + a2[2] + "€</color>";
                                                }
                                            }
                                        }
                                    }
                                    // Aligned columns: show name 30, internal reference 20, room
                                    // 20, date 30, then hours 7 characters wide. A show whose room
                                    // is not found gets an empty room column.
                                    if (type.value == 8 || type.value == 9)
                                    {
                                        string showname = cloud.p_shows[showpos].showname;
                                        results.text += "\n" + paded(showname, 30);
                                        string showref = cloud.p_shows[showpos].internalid;
                                        results.text += " " + paded(showref, 20);
                                        string roomname = "";
                                        int roompos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                                        if (roompos >= 0)
                                        {
                                            roomname = cloud.p_rooms[roompos].name;
                                        }
                                        results.text += " " + paded(roomname, 20);
                                        results.text += " " + paded(cloud.p_shows[showpos].dt.ToString(CultureInfo.CreateSpecificCulture("FR-fr")), 30);
                                        int posuser = cloud.getuserposfromid(userid);
                                        double tht2 = 0;
                                        double amount2 = 0;
                                        if (posuser >= 0 && posuser < cloud.p_users.Count)
                                        {
                                            int roleid;
                                            if (int.TryParse(a2[1], out roleid))
                                            {
                                                // Fixed hours and cachet counts per role. 10 gives
                                                // 12 h and 1 cachet, 2 gives 6 h and 0.5 cachet, 6
                                                // gives 4 h and 8 gives 7.5 h once per day, 7 gives
                                                // 3 h and 9 gives 3.75 h. Roles 6–9 add no cachets.
                                                if (roleid == 10)
                                                {
                                                    tht2 = 12;
                                                    amount2 = 1;
                                                    int p;
                                                    // Finds the person's contract by user id. If no
                                                    // contract exists, p ends equal to the old count and
                                                    // the new contract appended at that index is then
                                                    // filled. The same lookup repeats in each role
                                                    // branch below.
                                                    for (p = 0; p < contrats.Count; p++)
                                                    {
                                                        if (contrats[p].peopleid == cloud.p_users[posuser].id)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    if (p == contrats.Count)
                                                    {
                                                        contrat c = new contrat();
                                                        c.peopleid = cloud.p_users[posuser].id;
                                                        c.showids = new();
                                                        c.heurespershows = new();
                                                        // The contract type is fixed by the role label on
                                                        // the person's first counted show; later shows with
                                                        // another label do not change it.
                                                        c.type = a2[3] == "Comédien" ? 0 : 1;
                                                        contrats.Add(c);
                                                    }
                                                    contrats[p].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[p].totalcachets += amount2;
                                                    contrats[p].totalheures += tht2;
                                                    contrats[p].heurespershows.Add(tht2);
                                                }
                                                else if (roleid == 2)
                                                {
                                                    tht2 = 6;
                                                    amount2 = 0.5f;
                                                    int p;
                                                    for (p = 0; p < contrats.Count; p++)
                                                    {
                                                        if (contrats[p].peopleid == cloud.p_users[posuser].id)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    if (p == contrats.Count)
                                                    {
                                                        contrat c = new contrat();
                                                        c.peopleid = cloud.p_users[posuser].id;
                                                        c.showids = new();
                                                        c.heurespershows = new();
                                                        c.type = a2[3] == "Comédien" ? 0 : 1;
                                                        contrats.Add(c);
                                                    }
                                                    contrats[p].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[p].totalcachets += amount2;
                                                    contrats[p].totalheures += tht2;
                                                    contrats[p].heurespershows.Add(tht2);
                                                }
                                                else if (roleid == 6)
                                                {
                                                    if ((lastday != cloud.p_shows[showpos].dt.Day) || (lastmonth != cloud.p_shows[showpos].dt.Month) || (lastyear != cloud.p_shows[showpos].dt.Year))
                                                    {
                                                        lastday = cloud.p_shows[showpos].dt.Day;
                                                        lastmonth = cloud.p_shows[showpos].dt.Month;
                                                        lastyear = cloud.p_shows[showpos].dt.Year;
                                                        tht2 = 4;
                                                    }
                                                    int p;
                                                    for (p = 0; p < contrats.Count; p++)
                                                    {
                                                        if (contrats[p].peopleid == cloud.p_users[posuser].id)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    if (p == contrats.Count)
                                                    {
                                                        contrat c = new contrat();
                                                        c.peopleid = cloud.p_users[posuser].id;
                                                        c.showids = new();
                                                        c.heurespershows = new();
                                                        c.type = a2[3] == "Comédien" ? 0 : 1;
                                                        contrats.Add(c);
                                                    }
                                                    contrats[p].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[p].totalcachets += amount2;
                                                    contrats[p].totalheures += tht2;
                                                    contrats[p].heurespershows.Add(tht2);
                                                }
                                                else if (roleid == 8)
                                                {
                                                    if ((lastday != cloud.p_shows[showpos].dt.Day) || (lastmonth != cloud.p_shows[showpos].dt.Month) || (lastyear != cloud.p_shows[showpos].dt.Year))
                                                    {
                                                        lastday = cloud.p_shows[showpos].dt.Day;
                                                        lastmonth = cloud.p_shows[showpos].dt.Month;
                                                        lastyear = cloud.p_shows[showpos].dt.Year;
                                                        tht2 = 7.5;
                                                    }
                                                    int p;
                                                    for (p = 0; p < contrats.Count; p++)
                                                    {
                                                        if (contrats[p].peopleid == cloud.p_users[posuser].id)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    if (p == contrats.Count)
                                                    {
                                                        contrat c = new contrat();
                                                        c.peopleid = cloud.p_users[posuser].id;
                                                        c.showids = new();
                                                        c.heurespershows = new();
                                                        c.type = a2[3] == "Comédien" ? 0 : 1;
                                                        contrats.Add(c);
                                                    }
                                                    contrats[p].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[p].totalcachets += amount2;
                                                    contrats[p].totalheures += tht2;
                                                    contrats[p].heurespershows.Add(tht2);
                                                }
                                                else if (roleid == 7)
                                                {
                                                    tht2 = 3;
                                                    int p;
                                                    for (p = 0; p < contrats.Count; p++)
                                                    {
                                                        if (contrats[p].peopleid == cloud.p_users[posuser].id)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    if (p == contrats.Count)
                                                    {
                                                        contrat c = new contrat();
                                                        c.peopleid = cloud.p_users[posuser].id;
                                                        c.showids = new();
                                                        c.heurespershows = new();
                                                        c.type = a2[3] == "Comédien" ? 0 : 1;
                                                        contrats.Add(c);
                                                    }
                                                    contrats[p].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[p].totalcachets += amount2;
                                                    contrats[p].totalheures += tht2;
                                                    contrats[p].heurespershows.Add(tht2);
                                                }
                                                else if (roleid == 9)
                                                {
                                                    tht2 = 3.75f;
                                                    int p;
                                                    for (p = 0; p < contrats.Count; p++)
                                                    {
                                                        if (contrats[p].peopleid == cloud.p_users[posuser].id)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    if (p == contrats.Count)
                                                    {
                                                        contrat c = new contrat();
                                                        c.peopleid = cloud.p_users[posuser].id;
                                                        c.showids = new();
                                                        c.heurespershows = new();
                                                        c.type = a2[3] == "Comédien" ? 0 : 1;
                                                        contrats.Add(c);
                                                    }
                                                    contrats[p].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[p].totalcachets += amount2;
                                                    contrats[p].totalheures += tht2;
                                                    contrats[p].heurespershows.Add(tht2);
                                                }
                                            }
                                            // Only hour-bearing roles add to the person's totals.
                                            // A show that earns no hours, such as a second role-6
                                            // show the same day, gets a blank column. Percentage
                                            // and flat-fee roles print a label instead, and role 4
                                            // prints nothing.
                                            if (roleid == 2 || roleid == 10 || roleid == 6 || roleid == 7 || roleid == 8 || roleid == 9)
                                            {
                                                results.text += " " + paded((tht2 == 0) ? "" : (tht2.ToString("0.00 H")), 7);
                                                tht += tht2;
                                                amount += amount2;
                                            }
                                            else if (roleid == 0)
                                            {
                                                results.text += " " + paded("%", 7);
                                            }
                                            else if (roleid == 1)
                                            {
                                                results.text += " " + paded("forfait", 7);
                                            }
                                            else if (roleid == 5)
                                            {
                                                results.text += " " + paded("% d100%", 7);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Per-person footers appear only when non-zero. Example: one role-10 show and
                    // one role-2 show give "Heures totales: 18.00" and "Total cachets: 1.5".
                    if (tht > 0)
                    {
                        results.text += "\nHeures totales: " + tht.ToString("0.00");
                    }
                    if (amount > 0)
                    {
                        results.text += "\nTotal cachets: " + amount.ToString("0.0");
                    }
                }
            }

            // Type 2 sums payments per payment method, per show and over all shows. It resets
            // results to a show count before printing.
            if (type.value == 2)
            {
                getgpmok = 0;
                yield return new WaitUntil(() =>
                {
                    return cloud.getpms(login.loginowner) >= 0;
                });
                cloud.OnSuccess += ongpmok;
                cloud.OnError += ongpmerr;
                yield return new WaitUntil(() =>
                {
                    return getgpmok != 0;
                });

                if (getgpmok < 0)
                {
                    Debug.LogError("Erreur à la récupération de la liste des méthodes de paiement");
                }
                else
                {
                    // Indexed by position in cloud.p_pms, as is totalamounts2 per show, so a
                    // payment is added at the position whose id matches the id stored with it.
                    double[] pmtotalamounts = new double[cloud.p_pms.Count];
                    double pmgtotal = 0;

                    results.text = showposs.Count + " spectacle(s)\n";
                    for (int i = 0; i < showposs.Count; i++)
                    {
                        results.text += "\n\n<color=black>" + (i + 1) + " " + fullshowname(showposs[i]) + "</color>";

                        List<int> reserveposs = new List<int>();
                        List<uint> totalnbs = new List<uint>();
                        List<double> totalamounts = new List<double>();

                        string s = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
                        string[] ss = s.Split(';');
                        // A show whose capacity string is empty gets only its header line; its
                        // payments are neither listed nor counted in the grand totals.
                        if (s.Length > 0)
                        {
                            for (int k = 0; k < ss.Length; k++)
                            {
                                totalamounts.Add(0);
                            }
                            for (int k = 0; k < ss.Length; k++)
                            {
                                totalnbs.Add(0);
                            }

                            for (int k = 0; k < cloud.p_reserves.Count; k++)
                            {
                                if (cloud.p_shows[showposs[i]].id == cloud.p_reserves[k].showid)
                                {
                                    reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[k].id));
                                }
                            }

                            double[] totalamounts2 = new double[cloud.p_pms.Count];
                            double total = 0;

                            // Two reservations of the same show count as duplicates when they have
                            // the same non-empty origin and the same types string. One warning is
                            // printed per show; setting j past the end and breaking stops both
                            // loops.
                            for (int j = 0; j < reserveposs.Count; j++)
                            {
                                if (cloud.p_reserves[reserveposs[j]].origin.Length > 0)
                                {
                                    if (cloud.p_reserves[reserveposs[j]].showid == cloud.p_shows[showposs[i]].id)
                                    {
                                        for (int j2 = 0; j2 < reserveposs.Count; j2++)
                                        {
                                            if (j != j2)
                                            {
                                                if (cloud.p_reserves[reserveposs[j]].types == cloud.p_reserves[reserveposs[j2]].types)
                                                {
                                                    if (cloud.p_reserves[reserveposs[j2]].showid == cloud.p_shows[showposs[i]].id)
                                                    {
                                                        if (cloud.p_reserves[reserveposs[j]].origin == cloud.p_reserves[reserveposs[j2]].origin)
                                                        {
                                                            results.text += "\n\n<color=red>Des doublons de réservation existent</color>";
                                                            j = reserveposs.Count;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            for (int j = 0; j < reserveposs.Count; j++)
                            {
                                string[] sg = cloud.p_reserves[reserveposs[j]].tpayd.Split(';');
                                foreach (string s2 in sg)
                                {
                                    // tpayd holds ';'-separated payments with '$'-separated
                                    // fields: amount first, payment method id second. Entries with
                                    // fewer than four fields are ignored. Commas in the amount
                                    // become dots before the invariant-culture parse, so "12,50"
                                    // reads as 12.5.
                                    string[] ss2 = s2.Split('$');
                                    if (ss2.Length >= 4)
                                    {
                                        double amountpaid = 0;
                                        double.TryParse(ss2[0].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out amountpaid);
                                        int pmid = -1;
                                        int.TryParse(ss2[1], out pmid);
                                        int pmpos = 0;
                                        for (; pmpos < cloud.p_pms.Count; pmpos++)
                                        {
                                            if (pmid == cloud.p_pms[pmpos].id)
                                            {
                                                break;
                                            }
                                        }
                                        // A payment with an unknown method id is logged and left
                                        // out of every total.
                                        if (pmpos == cloud.p_pms.Count)
                                        {
                                            Debug.LogError("Identifiant de méthode de paiement introuvable");
                                        }
                                        else
                                        {
                                            totalamounts2[pmpos] += amountpaid;
                                            total += amountpaid;
                                            pmtotalamounts[pmpos] += amountpaid;
                                            pmgtotal += amountpaid;
                                        }
                                    }
                                }
                            }

                            for (int j2 = 0; j2 < cloud.p_pms.Count; j2++)
                            {
                                if (totalamounts2[j2] != 0)
                                {
                                    // A method with a fixed unit value is shown as count × unit
                                    // when the total is an exact multiple. Example: unit 10 and
                                    // total 30 give "3x10.00=30.00€". A total of 25 gives 2.5
                                    // units and is flagged in red instead.
                                    if (cloud.p_pms[j2].fixedvalue == 0)
                                    {
                                        results.text += "\r\n" + cloud.p_pms[j2].title + " " + totalamounts2[j2].ToString("0.00€");
                                    }
                                    else if ((int)(totalamounts2[j2] / cloud.p_pms[j2].fixedvalue) == (totalamounts2[j2] / cloud.p_pms[j2].fixedvalue))
                                    {
                                        results.text += "\r\n" + cloud.p_pms[j2].title + " " + (int)(totalamounts2[j2] / cloud.p_pms[j2].fixedvalue) + "x" + cloud.p_pms[j2].fixedvalue.ToString("0.00") + "=" + totalamounts2[j2].ToString("0.00€");
                                    }
                                    else
                                    {
                                        results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                        results.text += "\r\n" + cloud.p_pms[j2].title + " " + totalamounts2[j2].ToString("0.00€") + "</color>";
                                    }
                                }
                            }

                            results.text += "\n\r*** Total: " + total.ToString("0.00€");
                        }
                    }
                    // The cross-show totals use the same display rules and appear only when more
                    // than one show was selected.
                    if (showposs.Count > 1)
                    {
                        results.text += "\n\nTotaux pour l'ensemble des spectacles sélectionnés";
                        for (int j2 = 0; j2 < cloud.p_pms.Count; j2++)
                        {
                            if (pmtotalamounts[j2] != 0)
                            {
                                if (cloud.p_pms[j2].fixedvalue == 0)
                                {
                                    results.text += "\r\n" + cloud.p_pms[j2].title + " " + pmtotalamounts[j2].ToString("0.00€");
                                }
                                else if ((int)(pmtotalamounts[j2] / cloud.p_pms[j2].fixedvalue) == (pmtotalamounts[j2] / cloud.p_pms[j2].fixedvalue))
                                {
                                    results.text += "\r\n" + cloud.p_pms[j2].title + " " + (int)(pmtotalamounts[j2] / cloud.p_pms[j2].fixedvalue) + "x" + cloud.p_pms[j2].fixedvalue.ToString("0.00") + "=" + pmtotalamounts[j2].ToString("0.00€");
                                }
                                else
                                {
                                    results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                    results.text += "\r\n" + cloud.p_pms[j2].title + " " + pmtotalamounts[j2].ToString("0.00€") + "</color>";
                                }
                            }
                        }

                        results.text += "\n\r*** Total: " + pmgtotal.ToString("0.00€");
                    }
                }
            }

            // Priced report types. Each selected show gets a header, a pricing section from
            // showstatforthesereservesposs and contributions to the grand totals. Which parts are
            // printed depends on the type.
            if (type.value == 1 || type.value == 5 || type.value == 6 || type.value == 10 || type.value == 11 || type.value == 12 || type.value == 13 || type.value == 14 || type.value == 16)
            {
                // Replaces the progress text. Any earlier lines from types 4, 8 and 9 are not part
                // of these types' output.
                results.text = showposs.Count + " spectacle(s)\n";


                for (int i = 0; i < showposs.Count; i++)
                {
                    if (type.value == 12 || type.value == 13 || type.value == 14)
                    {

                    }
                    else
                    {
                        // Type 16 writes a plain block per show into basictext instead of results.
                        // Types 12–14 print no header at all.
                        if (type.value == 16)
                        {
                            int capa = 0;
                            int roompos = cloud.getroomposfromid(cloud.p_shows[showposs[i]].room);
                            if (roompos >=0)
                            {
                                // The capacity is the number after ':' in the room's first ';'
                                // entry. Example: "Salle:120;Balcon:40" gives 120. Without a ':'
                                // it stays 0.
                                var capacityparts = cloud.p_rooms[roompos].capacity.Split(';')[0].Split(':');
                                if (capacityparts.Length > 1)
                                {
                                    int.TryParse(capacityparts[1], out capa);
                                }
                            }
                            basictext += "\n\nTitre et date:\n"+fullshowname(showposs[i])+"\nNom et coordonnées de la compagnie:\nTroupe Exemple, 1 place de l'Exemple, 00000 Villexemple\nOrganisateur / payeur:\nOrganisateur Exemple SAS\nJauge:\n"+capa.ToString();
                        }
                        else
                        {
                            results.text += "\n<color=black>" + (i + 1) + " " + fullshowname(showposs[i]) + "</color>\n";
                        }
                    }
                    List<int> reserveposs = new();
                    List<uint> totalnbs = new();
                    List<double> totalamounts = new();
                    string s = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
                    string[] ss = s.Split(';');
                    if (s.Length > 0)
                    {
                        for (int k = 0; k < ss.Length; k++)
                        {
                            totalamounts.Add(0);
                        }
                        for (int k = 0; k < ss.Length; k++)
                        {
                            totalnbs.Add(0);
                        }

                        for (int k = 0; k < cloud.p_reserves.Count; k++)
                        {
                            if (cloud.p_shows[showposs[i]].id == cloud.p_reserves[k].showid)
                            {
                                reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[k].id));
                            }
                        }
                        List<double> _ttva_2 = new List<double>();
                        List<double> tva_2 = new List<double>();
                        double droitsd;
                        double totaltva;
                        double totalttc;
                        double afacturerpartage50;
                        double totalht;
                        double astpcnv;
                        // The onlyplace argument is true for types 5, 6, 10, 11, 13, 14 and 16.
                        // That switches on the author-rights, ASTP/CNV and 50% share lines, using
                        // the show's own rate, fees and percentage.
                        string rr = showstatforthesereservesposs(ref _ttva_2, ref tva_2, out totaltva, out totalttc, out afacturerpartage50, out totalht, reserveposs, ref totalnbs, ref totalamounts, ss, out droitsd, out astpcnv, false, cloud.p_shows[showposs[i]].dauteur, 0, (type.value == 5 || type.value == 6 || type.value == 13 || type.value == 14 || type.value == 10 || type.value == 11 || type.value == 16), cloud.p_shows[showposs[i]].frais, cloud.p_shows[showposs[i]].astpcnv);
                        // Types 10–14 keep the per-show text hidden and still add to the totals.
                        if (type.value != 10 && type.value != 11 &&  type.value != 12 && type.value != 13 && type.value != 14)
                        {
                            if (type.value == 16)
                            {
                                basictext += rr;
                            }
                            else
                            {
                                results.text += rr;
                            }
                        }

                        // Merges this show's per-rate VAT into the grand lists by exact rate
                        // value. A new rate appends a pair, and an existing rate adds to its
                        // amount.
                        for (int j = 0; j < _ttva_2.Count; j++)
                        {
                            int k = _bigtotalttva.IndexOf(_ttva_2[j]);
                            if (k < 0)
                            {
                                _bigtotalttva.Add(_ttva_2[j]);
                                _bigtotaltva.Add(tva_2[j]);
                            }
                            else
                            {
                                _bigtotaltva[k] += tva_2[j];
                            }
                        }
                        bigtotaldroitsdauteur += droitsd;
                        bigtotalastpcnv += astpcnv;
                        bigtotaltva += totaltva;
                        bigtotalafacturer += afacturerpartage50;
                        bigtotalht += totalht;
                        bigtotalttc += totalttc;
                        // Category 0 is places, 1 is meals and 2 is drinks. Meals and drinks are
                        // only added when the show's capacity string has those categories.
                        bigtotalnbplaces += (int)totalnbs[0];
                        if (totalnbs.Count > 1)
                        {
                            bigtotalrepasttc += totalamounts[1];
                            bigtotalnbrepas += (int)totalnbs[1];
                        }
                        if (totalnbs.Count > 2)
                        {
                            bigtotalboissonsttc += totalamounts[2];
                            bigtotalnbboissons += (int)totalnbs[2];
                        }
                    }
                }
            }

            // The amount to invoice is printed unless the type is one of 10–14, and only when it
            // is positive.
            if (bigtotalafacturer > 0 && type.value != 10 && type.value != 11 && type.value != 12 && type.value != 13 && type.value != 14)
            {
                results.text += "\n<color=black>Total global à facturer HT: " + bigtotalafacturer.ToString("0.00") + "€</color>";
            }
            // Types 5 and 16 stop after the invoice line. Type 11 prints places, HT and ASTP/CNV
            // halved; places use integer division, so 301 becomes 150. Type 10 hides averages, HT
            // and VAT totals.
            if (type.value != 5 && type.value != 16)
            {
                if (bigtotalht > 0 && showposs.Count > 0)
                {
                    if (type.value != 11)
                    {
                        results.text += "\n<color=black>Nombre total de places: " + bigtotalnbplaces + "</color>";
                    }
                    if (type.value == 11)
                    {
                        results.text += "\n<color=black>Nombre total de places: " + bigtotalnbplaces / 2 + "</color>";
                    }

                    if (type.value != 10 && type.value != 11)
                    {
                        // Integer division: 7 places over 2 shows prints 3.
                        results.text += "\n<color=black>Moyenne nombre de places par spectacle: " + bigtotalnbplaces / showposs.Count + "</color>";
                    }
                }
                if (bigtotalht > 0)
                {
                    if (type.value != 10 && type.value != 11)
                    {
                        results.text += "\n<color=black>Moyenne ca HT par spectacle: " + (bigtotalht / showposs.Count).ToString("0.00") + "€</color>";
                    }
                    if (type.value != 10)
                    {
                        if (type.value != 11)
                        {
                            results.text += "\n<color=black>Total global HT: " + bigtotalht.ToString("0.00") + "€</color>";
                        }
                        if (type.value == 11)
                        {
                            results.text += "\n<color=black>Total global HT: " + (bigtotalht / 2).ToString("0.00") + "€</color>";
                        }
                    }
                    results.text += "\n<color=black>Moyenne prix des places HT: " + (bigtotalht / bigtotalnbplaces).ToString("0.00") + "€</color>";
                }
                if (bigtotalttc > 0)
                {
                    if (type.value != 11)
                    {
                        results.text += "\n<color=black>Total global TTC: " + (bigtotalttc).ToString("0.00") + "€</color>";
                    }
                    if (type.value != 10 && type.value != 11)
                    {
                        results.text += "\n<color=black>Moyenne prix des places TTC: " + (bigtotalttc / bigtotalnbplaces).ToString("0.00") + "€</color>";
                        results.text += "\n<color=black>Moyenne ca TTC par spectacle: " + (bigtotalttc / showposs.Count).ToString("0.00") + "€</color>";
                    }
                }
                if (bigtotaltva > 0)
                {
                    if (type.value != 10 && type.value != 11)
                    {
                        results.text += "\n<color=black>Total global TVA : " + (bigtotaltva).ToString("0.00") + "€</color>";
                    }
                }
                if (bigtotaldroitsdauteur > 0)
                {
                    if (type.value != 11)
                    {
                        results.text += "\n<color=black>Total global droits d'auteur : " + (bigtotaldroitsdauteur).ToString("0.00") + "€</color>";
                    }
                }
                if (bigtotalastpcnv > 0)
                {
                    if (type.value != 10)
                    {
                        if (type.value != 11)
                        {
                            results.text += "\n<color=black>Total global ASTP/CNV : " + (bigtotalastpcnv).ToString("0.00") + "€</color>";
                        }
                        if (type.value == 11)
                        {
                            results.text += "\n<color=black>Total global ASTP/CNV : " + (bigtotalastpcnv / 2).ToString("0.00") + "€</color>";
                        }
                    }
                }
                if (_bigtotalttva.Count > 0)
                {
                    for (int j = 0; j < _bigtotalttva.Count; j++)
                    {
                        if (type.value != 10 && type.value != 11)
                        {
                            results.text += "\nTotal global tva à " + (_bigtotalttva[j]).ToString("0.00") + "% " + (_bigtotaltva[j]).ToString("0.00") + "€";
                        }
                    }
                }
                // Meal and drink totals only appear for types 1 and 12.
                if (type.value == 1 || type.value == 12)
                {
                    results.text += "\n<color=black>Total repas : " + (bigtotalnbrepas).ToString() + " (" + (bigtotalrepasttc).ToString("0.00") + "€ TTC)</color>";
                    results.text += "\n<color=black>Total boissons : " + (bigtotalnbboissons).ToString() + " (" + (bigtotalboissonsttc).ToString("0.00") + "€ TTC)</color>";
                }
            }
            // Marks the end of the reservation-based reports; it is skipped when the reservation
            // request failed.
            results.text += "\nFait!";
        }

        // Type 9 writes one contract per person. The cachet count is valued at a fixed 118 per
        // cachet, and the show, place, date and weekly-hours fields are built from the person's
        // shows.
        if (type.value == 9)
        {
            for (int i = 0; i < contrats.Count; i++)
            {
                topdf pdf = new topdf();
                double prixcachet = 118;
                pdf.type = contrats[i].type;
                // Doubles are concatenated using the fr-FR thread culture. Example: 1.5 cachets
                // gives "- 1,5 cachets de 118 euros bruts," and a total of 177.
                pdf.LISTECACHETETMONTANT = "- " + contrats[i].totalcachets + " cachets de " + prixcachet + " euros bruts,";
                pdf.TOTALCACHETETMONTANT = "- Soit un total de " + (contrats[i].totalcachets * prixcachet) + " euros.";
                pdf.DATEDUJOUR = DateTime.Now.ToShortDateString();

                // The person's first show seeds the show list, the place list and both ends of the
                // contract period; the loop from index 1 adds the rest.
                int showpos = cloud.getshowposfromid(contrats[i].showids[0]);
                var dtdebut = cloud.p_shows[showpos].dt;
                var dtfin = cloud.p_shows[showpos].dt;
                pdf.LISTENOMSPECTACLESAVECNUMEROOBJETS = "- " + cloud.p_shows[showpos].showname + "  (n° d’objet :" + cloud.p_shows[showpos].internalid + ")";
                List<string> lst = new List<string>();
                lst.Add(pdf.LISTENOMSPECTACLESAVECNUMEROOBJETS);
                pdf.LISTELIEUXREPRESENTATION = "";
                int roompos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                if (roompos >= 0)
                {
                    pdf.LISTELIEUXREPRESENTATION += cloud.p_rooms[roompos].name + " " + cloud.p_rooms[roompos].postaladdress;
                }

                // The issuer is read from the dropdown's caption text. With fewer than seven
                // ';'-separated parts, the seven contract info fields stay null.
                var ss = ddemetteurcontrat.captionText.text.Split(';');
                if (ss.Length >= 7)
                {
                    pdf.INFOCONTRAT1 = ss[0];
                    pdf.INFOCONTRAT2 = ss[1];
                    pdf.INFOCONTRAT3 = ss[2];
                    pdf.INFOCONTRAT4 = ss[3];
                    pdf.INFOCONTRAT5 = ss[4];
                    pdf.INFOCONTRAT6 = ss[5];
                    pdf.INFOCONTRAT7 = ss[6];
                }

                List<string> lieux = new List<string> { pdf.LISTELIEUXREPRESENTATION };
                // Swaps neighbouring shows that are out of date order, moving the hours entry at
                // the same index so the two lists stay paired.
                for (int j = 0; j < contrats[i].showids.Count - 1; j++)
                {
                    int showidpos1 = cloud.getshowposfromid(contrats[i].showids[j]);
                    int showidpos2 = cloud.getshowposfromid(contrats[i].showids[j + 1]);
                    if (cloud.p_shows[showidpos1].dt > cloud.p_shows[showidpos2].dt)
                    {
                        int id = contrats[i].showids[j];
                        contrats[i].showids[j] = contrats[i].showids[j + 1];
                        contrats[i].showids[j + 1] = id;
                        double ht = contrats[i].heurespershows[j];
                        contrats[i].heurespershows[j] = contrats[i].heurespershows[j + 1];
                        contrats[i].heurespershows[j + 1] = ht;
                    }
                }
                pdf.LISTESEMAINESAVECHEURES = "";
                // The weekly list starts on the Monday of the first show's week: the loop steps
                // back one day at a time until it reaches a Monday.
                DateTime startdt = cloud.p_shows[cloud.getshowposfromid(contrats[i].showids[0])].dt.Date;
                for (; startdt.DayOfWeek != DayOfWeek.Monday; startdt -= new TimeSpan(1, 0, 0, 0))
                {

                }
                // Each pass covers Monday 00:00 to the next Monday and advances seven days. The
                // loop runs at least once and repeats while the week start is before the last
                // show's time. Example: shows on a Wednesday and the following Tuesday give two
                // weeks.
                do
                {
                    double hoursweek = 0;
                    for (int j = 0; j < contrats[i].showids.Count; j++)
                    {
                        // A show counts for a week when it falls in the seven days from startdt,
                        // Monday 00:00. Weeks with no hours are left out of the text.
                        if ((cloud.p_shows[cloud.getshowposfromid(contrats[i].showids[j])].dt >= startdt) && (cloud.p_shows[cloud.getshowposfromid(contrats[i].showids[j])].dt < startdt + new TimeSpan(7, 0, 0, 0)))
                        {
                            hoursweek += contrats[i].heurespershows[j];
                        }
                    }
                    if (hoursweek > 0)
                    {
                        if (pdf.LISTESEMAINESAVECHEURES.Length > 0)
                        {
                            pdf.LISTESEMAINESAVECHEURES += "\r\n";
                        }
                        // Long dates use the fr-FR culture. The end label is the week's Sunday,
                        // six days after the Monday.
                        pdf.LISTESEMAINESAVECHEURES += "Semaine du " + startdt.ToLongDateString() + " au " + (startdt + new TimeSpan(6, 0, 0, 0)).ToLongDateString();
                        pdf.LISTESEMAINESAVECHEURES += " : " + hoursweek.ToString() + " heures";
                    }

                    startdt += new TimeSpan(7, 0, 0, 0);
                }
                while (startdt < cloud.p_shows[cloud.getshowposfromid(contrats[i].showids[contrats[i].showids.Count - 1])].dt);

                // Places and show names are added once each, by exact string match. The contract
                // period runs from the earliest to the latest show date, whatever the list order.
                for (int j = 1; j < contrats[i].showids.Count; j++)
                {
                    showpos = cloud.getshowposfromid(contrats[i].showids[j]);
                    roompos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                    if (roompos >= 0)
                    {
                        string r = cloud.p_rooms[roompos].name + " " + cloud.p_rooms[roompos].postaladdress;
                        if (!lieux.Contains(r))
                        {
                            lieux.Add(r);
                            pdf.LISTELIEUXREPRESENTATION += "\r\n" + r;
                        }
                    }

                    string n = "- " + cloud.p_shows[showpos].showname + "  (n° d’objet :" + cloud.p_shows[showpos].internalid + ")";
                    if (!lst.Contains(n))
                    {
                        lst.Add(n);
                        pdf.LISTENOMSPECTACLESAVECNUMEROOBJETS += "\r\n" + n;
                    }
                    if (dtdebut > cloud.p_shows[showpos].dt)
                    {
                        dtdebut = cloud.p_shows[showpos].dt;
                    }
                    if (dtfin < cloud.p_shows[showpos].dt)
                    {
                        dtfin = cloud.p_shows[showpos].dt;
                    }
                }
                pdf.DATEENGAGEMENT = dtdebut.ToShortDateString();
                pdf.DATEFINCONTRAT = dtfin.ToShortDateString();
                pdf.DATEDEBUTCONTRAT = pdf.DATEENGAGEMENT;

                // Sums hours over every selected show of the person, not per calendar month.
                pdf.TOTALHEURESPARMOIS = contrats[i].totalheures + " heures par mois";

                int userpos = cloud.getuserposfromid(contrats[i].peopleid);
                // Missing personal fields are reported in red, but the contract files are still
                // written and the tool is still started.
                if (cloud.p_users[userpos].titre.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Titre non documenté</color>";
                }
                if (cloud.p_users[userpos].nationalite.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Nationalité non documentée</color>";
                }
                if (cloud.p_users[userpos].numss.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Numéro sécurité sociale non documenté</color>";
                }
                if (cloud.p_users[userpos].numcongesspectacle.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Numéro congés spectacle non documenté</color>";
                }
                if (cloud.p_users[userpos].datenaissance.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Date de naissance non documentée</color>";
                }
                if (cloud.p_users[userpos].lieunaissance.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Lieu de naissance non documenté</color>";
                }
                if (cloud.p_users[userpos].postaladd.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + ": Adresse postale non documentée</color>";
                }

                // The person's record and the contract fields go into two separate temp files as
                // JSON lines. The files are closed before the external process starts so it can
                // read them completely.
                string userstr = JsonUtility.ToJson(cloud.p_users[userpos]);
                string userfilename = System.IO.Path.GetTempFileName();
                System.IO.StreamWriter somefile = new System.IO.StreamWriter(userfilename, true);
                somefile.WriteLine(userstr);
                somefile.Close();

                string pdfstr = JsonUtility.ToJson(pdf);
                string pdffilename = System.IO.Path.GetTempFileName();
                System.IO.StreamWriter somepdffile = new System.IO.StreamWriter(pdffilename, true);
                somepdffile.WriteLine(pdfstr);
                somepdffile.Close();

                string launchpdf = Application.streamingAssetsPath + "\\Release\\net8.0\\pdf.exe";
                string templatepath = "";
                if (pdf.type == 0)
                {
                    templatepath = Application.streamingAssetsPath + "\\Release\\net8.0\\contratcomedien.txt";
                }
                else
                {
                    templatepath = Application.streamingAssetsPath + "\\Release\\net8.0\\contratregisseur.txt";
                }
                // The tool receives three quoted paths in order: the person file, the template and
                // the contract-field file. Contract type 0 uses the "comedien" template and any
                // other value the "regisseur" one.
                string pdfcmd = "\"" + userfilename + "\" \"" + templatepath + "\" \"" + pdffilename + "\"";

                System.Diagnostics.Process.Start(launchpdf, pdfcmd);
            }
        }

        // Type 16 shows the accumulated plain text only at the very end, replacing the progress
        // text.
        if (type.value == 16)
        {
            resultsbasictext.text = basictext;
        }
        inrefresh = false;
    }

    /// <summary>
    /// Prices a set of reservations given by their positions in cloud.p_reserves. It returns the
    /// report text and outputs HT, TTC and VAT totals, the invoice share, the author-rights amount
    /// and the ASTP/CNV amount. It adds category counts and amounts into totalnbs and totalamounts,
    /// and per-rate VAT into _ttva and tva; all four lists belong to the caller and are never reset
    /// here.
    /// </summary>
    public string showstatforthesereservesposs(ref List<double> _ttva, ref List<double> tva, out double totaltva, out double totalttc, out double afacturerpartage50, out double totalht, List<int> reserveposs, ref List<uint> totalnbs, ref List<double> totalamounts, string[] catandcaps, out double retmontantdroitdauteur, out double retmontantastpcnv, bool nortf = false, double droits = 0, double prcdu = 0, bool onlyplace = false, double frais = 0, double astpcnv = 0)
    {
        int fidelityp = 0;
        int nofidelityp = 0;

        // Type 16 never gets color tags, so its text stays plain for basictext and the clipboard.
        if (type.value == 16)
        {
            nortf = true;
        }

        string retstr = "";
        // Ticket groups as parallel lists: label, unit price, count and VAT rate. A group is
        // identified by all three of label, price and rate.
        List<string> tg = new List<string>();
        List<double> pg = new List<double>();
        List<uint> ng = new List<uint>();
        List<double> tvags = new List<double>();
        bool bRemboursement = false;
        for (int j = 0; j < reserveposs.Count; j++)
        {
            List<uint> placesparnature = new List<uint>();
            List<double> montantsparnature = new List<double>();
            List<double> montantsparnature2 = new List<double>();
            List<uint> remboursementsparnature = new List<uint>();

            int reservepos = reserveposs[j];

            // Positions outside the list and reservations whose show is not found are skipped
            // silently.
            if (reservepos < cloud.p_reserves.Count)
            {
                int showpos = cloud.getshowposfromid(cloud.p_reserves[reservepos].showid);
                if (showpos >= 0)
                {
                    string[] sgprices = cloud.p_shows[showpos].prices.Split(';');
                    string[] sgtva = cloud.p_shows[showpos].tva.Split(';');
                    // The first call fills per-category place counts and amounts, plus the
                    // per-category counts that form the ticket groups below. The second call, with
                    // different flags, is only used for its text: any non-empty result marks that
                    // refunds exist.
                    reservelist.toplacestr(cloud, cloud.p_reserves[reservepos].showid, cloud.p_reserves[reservepos].types, ref placesparnature, ref montantsparnature, ref montantsparnature2, ref remboursementsparnature, cloud.p_reserves[reservepos].printed, cloud.p_reserves[reservepos].refunded, true, true, false, onlyplace);
                    List<uint> placesparnature_r = new List<uint>();
                    List<double> montantsparnature_r = new List<double>();
                    List<double> montantsparnature_r2 = new List<double>();
                    List<uint> remboursementsparnature_r = new List<uint>();
                    string strrmb = reservelist.toplacestr(cloud, cloud.p_reserves[reservepos].showid, cloud.p_reserves[reservepos].types, ref placesparnature_r, ref montantsparnature_r, ref montantsparnature_r2, ref remboursementsparnature_r, cloud.p_reserves[reservepos].printed, cloud.p_reserves[reservepos].refunded, true, false, true, onlyplace);

                    // Indexes totalnbs and totalamounts by category, so the caller must size both
                    // to at least the number of categories the show returns.
                    for (int k = 0; k < placesparnature.Count; k++)
                    {
                        totalamounts[k] += montantsparnature2[k];
                        totalnbs[k] += placesparnature[k];
                    }

                    if (strrmb.Length > 0 && type.value != 16)
                    {
                        bRemboursement = true;
                    }

                    for (int k = 0; k < remboursementsparnature.Count; k++)
                    {
                        if (remboursementsparnature[k] > 0)
                        {
                            // A price entry is split on ':'. Field 0 is the label, field 1 the
                            // price (comma read as dot) and field 3 the position of its rate in
                            // the show's VAT list. An entry whose rate position is out of range or
                            // whose numbers fail to parse adds nothing.
                            string[] sgprice = sgprices[k].Split(':');
                            double price;
                            if(int.TryParse(sgprice[3], out int tvapos))
                            {
                                if (tvapos >= 0 && tvapos < sgtva.Length)
                                {
                                    if (double.TryParse(sgprice[1].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out price))
                                    {
                                        double dtva = 0;
                                        if (double.TryParse(sgtva[tvapos].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dtva))
                                        {
                                            int i = 0;
                                            for (; i < tg.Count; i++)
                                            {
                                                if ((tg[i] == sgprice[0]) && (pg[i] == price) && (tvags[i] == dtva))
                                                {
                                                    break;
                                                }
                                            }
                                            if (i == tg.Count)
                                            {
                                                tg.Add(sgprice[0]);
                                                pg.Add(price);
                                                ng.Add(0);
                                                tvags.Add(dtva);
                                            }
                                            ng[i] += remboursementsparnature[k];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // The refund remark is omitted for type 16 and in red otherwise unless nortf is set.
        if (bRemboursement && type.value != 16)
        {
            if (!nortf)
            {
                retstr += "<color=red>";
            }
            retstr += "\r\nRemarque : des remboursements existent, les tickets remboursés ne sont pas comptabilisés dans les informations ci-dessous";
            if (!nortf)
            {
                retstr += "</color>";
            }
        }

        if (!nortf)
        {
            retstr += "<color=#008000ff>";
        }
        // Distinct VAT rates, each with its TTC total (_tvat) and the VAT inside it (_tvaa), kept
        // in parallel by index.
        List<double> _tvags = new List<double>();
        List<double> _tvaa = new List<double>();
        List<double> _tvat = new List<double>();
        for (int i = 0; i < tg.Count; i++)
        {
            if (!_tvags.Contains(tvags[i]))
            {
                _tvags.Add(tvags[i]);
                _tvat.Add(0);
                _tvaa.Add(0);
            }
        }
        for (int i = 0; i < tg.Count; i++)
        {
            if (ng[i] > 0)
            {
                // For type 16, tickets are counted instead of listed: a zero price counts as free
                // and any other price as paying.
                if (type.value == 16)
                {
                    if (pg[i] == 0)
                    {
                        fidelityp += (int)ng[i];
                    }
                    else
                    {
                        nofidelityp += (int)ng[i];
                    }
                }
                else
                {
                    retstr += "\n" + ng[i] + " Ticket(s) " + tg[i] + " " + pg[i] + "€ Tva " + tvags[i] + "%";
                }
                for (int j = 0; j < _tvags.Count; j++)
                {
                    if (_tvags[j] == tvags[i])
                    {
                        _tvat[j] += (pg[i] * ng[i]);
                    }
                }
            }
        }
        // Prices are treated as VAT-inclusive: HT = TTC / (1 + rate/100) and VAT = TTC − HT.
        // Example: 110 € at 10% gives HT 100 and VAT 10; 105.50 € at 5.5% gives 100 and 5.50.
        for (int i = 0; i < _tvags.Count; i++)
        {
            var ht = _tvat[i] / (1 + (_tvags[i] / 100));
            _tvaa[i] = _tvat[i] - ht;
        }

        if (!nortf)
        {
            retstr += "</color>";
            retstr += "<color=purple>";
        }

        // Each category line needs catandcaps to have an entry at the same index; the category
        // name is taken from the part before the first ':'.
        for (int i = 0; i < totalnbs.Count; i++)
        {
            if (totalnbs[i] > 0)
            {
                string[] tt = catandcaps[i].Split(':');
                if (type.value != 16)
                {
                    retstr += "\n" + totalnbs[i].ToString() + " " + tt[0] + " " + totalamounts[i].ToString("0.00") + "€ Moyenne prix:" + (totalamounts[i] / totalnbs[i]).ToString("0.00") + "€";
                }
            }
        }
        if (!nortf)
        {
            retstr += "</color>";
            retstr += "<color=#808000ff>";
        }

        // Only rates with positive takings reach the totals and the caller's rate lists. A new
        // rate appends a zero slot to both lists, which is then set and added to.
        totaltva = 0;
        totalttc = 0;
        double totalht2=0;
        for (int i = 0; i < _tvags.Count; i++)
        {
            // Every rate with takings feeds the totals, 0% rates included.
            if (_tvat[i] > 0)
            {
                totaltva += _tvaa[i];
                totalttc += _tvat[i];

                double d = _tvat[i] / (1 + (_tvags[i] / 100));
                totalht2 += d;

                if (type.value != 16)
                {
                    retstr += "\nTva à " + _tvags[i].ToString("0.00") + "% HT:" + d.ToString("0.00") + " TVA:" + _tvaa[i].ToString("0.00") + "€ TTC:" + _tvat[i].ToString("0.00") + "€";
                }

                int j = 0;
                for (; j < _ttva.Count; j++)
                {
                    if (_ttva[j] == _tvags[i])
                    {
                        break;
                    }
                }
                if (j == _ttva.Count)
                {
                    _ttva.Add(0);
                    tva.Add(0);
                }
                _ttva[j] = _tvags[i];
                tva[j] += _tvaa[i];
            }
        }
        if (!nortf)
        {
            retstr += "</color>";
        }

        // The share and deductions stay zero unless onlyplace is set and the type is not 16, so
        // most reports output zero for them.
        afacturerpartage50 = 0;
        double droitsdauteur = 0;
        double montantprecompte = 0;

        if (type.value == 16)
        {
            retstr += "\nRecette HT:\n" + totalht2.ToString("0.00") + "€";
            retstr += "\nNombre de payants:\n" + nofidelityp.ToString();
            retstr += "\nNombre de gratuits:\n" + fidelityp.ToString();
        }
        else
        {
            retstr += "\nTotaux HT:" + totalht2.ToString("0.00") + "€ TTC:" + totalttc.ToString("0.00") + "€ TVA:" + totaltva.ToString("0.00") + "€";

            // The share starts from HT. ASTP/CNV is a percentage of HT and author rights a
            // percentage of TTC; each one set is subtracted, the result is halved and the fees are
            // added. Example: HT 1000, TTC 1100, 3.5% ASTP = 35 and 10% rights = 110 give (1000 −
            // 145) / 2 = 427.50, or 477.50 with 50 of fees.
            var afacturerpartage = totalht2;
            if (onlyplace)
            {
                if (astpcnv > 0)
                {
                    montantprecompte = totalht2 * astpcnv / 100;
                    retstr += "\nAstp Cnv " + astpcnv + "% calculé sur total HT: " + montantprecompte.ToString("0.00") + "€";
                    if (droits == 0)
                    {
                        retstr += "\nTotaux HT-astpcnv: " + (totalht2 - montantprecompte).ToString("0.00") + "€";
                    }
                    afacturerpartage = totalht2 - montantprecompte;
                }
                if (droits > 0)
                {
                    droitsdauteur = totalttc * droits / 100;
                    retstr += "\nDroits d'auteur " + droits + "% calculé sur total TTC: " + droitsdauteur.ToString("0.00") + "€";
                    if (astpcnv == 0)
                    {
                        retstr += "\nTotaux HT-droits d'auteurs: " + (totalht2 - droitsdauteur).ToString("0.00") + "€";
                    }
                    afacturerpartage = totalht2 - droitsdauteur;
                }
                // With both deductions set, this line overrides the single-deduction results
                // above, so both are subtracted once each.
                if (astpcnv > 0 && droits > 0)
                {
                    afacturerpartage = totalht2 - (droitsdauteur + montantprecompte);
                    retstr += "\nTotaux HT-(droits d'auteurs+astpcnv): " + (totalht2 - droitsdauteur - montantprecompte).ToString("0.00") + "€";
                }
                afacturerpartage /= 2;
                afacturerpartage50 = afacturerpartage;
                if (frais > 0)
                {
                    retstr += "\nPour info, si partage (50%): " + (afacturerpartage).ToString("0.00") + "€ +" + frais.ToString("0.00") + "€ (frais) = " + (afacturerpartage + frais).ToString("0.00") + "€";
                    afacturerpartage50 = afacturerpartage + frais;
                }
                else
                {
                    retstr += "\nPour info, si partage (50%): " + (afacturerpartage).ToString("0.00") + "€";
                    afacturerpartage50 = afacturerpartage;
                }
            }
        }

        retstr += "\n";

        // Outputs are assigned last; on every path they hold the values computed above, or zero
        // when their section was skipped.
        totalht = totalht2;
        retmontantdroitdauteur = droitsdauteur;
        retmontantastpcnv = montantprecompte;
        return retstr;
    }

    /// <summary>
    /// Builds a header from the show name, its room's short name and its date and time in fr-FR
    /// format. The room must exist, because its position is used as an index without a check.
    /// </summary>
    private String fullshowname(int pos)
    {
        return cloud.p_shows[pos].showname + " " + getroominfos(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[pos].room)]) + " " + cloud.p_shows[pos].dt.ToString(CultureInfo.CreateSpecificCulture("fr-FR"));
    }

    private String getroominfos(pcloud.p_room R)
    {
        return R.shortname;
    }

    /// <summary>
    /// Starts a queued refresh once no run is active and more than 1000 ms have passed since the
    /// last refresh() call. Clearing pleaserefresh and setting inrefresh together keeps the next
    /// frames from starting a second coroutine.
    /// </summary>
    void Update()
    {
        if (pleaserefresh && inrefresh == false && (Environment.TickCount - pleaserefreshtime > 1000))
        {
            pleaserefresh = false;
            inrefresh = true;
            StartCoroutine(dorefresh());
        }
    }

    /// <summary>
    /// Returns to the scene at build index 1.
    /// </summary>
    public void onback()
    {
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Copies the report to the system clipboard. Type 16 copies the plain buffer directly; other
    /// types copy results after removing rich-text tags.
    /// </summary>
    public void oncopy()
    {
        if (type.value == 16)
        {
            GUIUtility.systemCopyBuffer = basictext;
        }
        else
        {
            // The non-greedy pattern removes each tag separately: "<color=black>Total</color>"
            // becomes "Total".
            GUIUtility.systemCopyBuffer = Regex.Replace(results.text, "<.*?>", string.Empty);
        }
    }
}
