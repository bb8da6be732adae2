/*
 * Talks to the backend one request at a time. The public get, add, update and global methods build
 * a form, and send refuses it while busy. Otherwise send starts dosend, which posts the form to
 * url plus the operation name; in a later frame it clears busy and raises OnSuccess or OnError
 * with the reply. Callers hand the reply text to a parseX method, which rebuilds the matching
 * public list by mapping each row's names onto the fields of a nested row class. The posfromid
 * helpers and sortshowbydate then work on those lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The one door to the backend ("the cloud"). A getX call sends one request and returns 0, or -1
/// when a request is still pending and nothing was sent; the reply then comes in a later frame
/// through exactly one of OnSuccess (the reply text) or OnError (the error). Replies hold one row
/// per line, each row "name=value&amp;name=value" escaped as in a URL; parseX turns them into the
/// lists below.
/// </summary>
public class pcloud : MonoBehaviour
{
    /// <summary>
    /// Operation names are appended to this, so it needs its trailing '/'; a list request posts to
    /// url + "list".
    /// </summary>
    public string url = "http://127.0.0.1:8765/";

    /// <summary>
    /// Every subscriber gets every reply, whoever sent the request, so a caller attaches its
    /// handler just before sending and detaches it in the handler, as login does.
    /// </summary>
    public event Action<string> OnSuccess;
    public event Action<string> OnError;

    [Serializable]
    public class p_show
    {
        public int id;
        public string showname = "";
        public DateTime dt;
        public int room;
        public int duree;
        public string status = "";
        public string peoples = "";
        public string internalid = "";
        public string prices = "";
        public string tva = "";
        public double dauteur;
        public double frais;
        public double astpcnv;
    }

    [Serializable]
    public class p_user
    {
        public int id;
        public string firstname = "";
        public string lastname = "";
        public string status = "";
        public string titre = "";
        public string nationalite = "";
        public string numss = "";
        public string numcongesspectacle = "";
        public string datenaissance = "";
        public string lieunaissance = "";
        public string postaladd = "";
    }

    [Serializable]
    public class p_room
    {
        public int id;
        public string name = "";
        public string shortname = "";
        public string capacity = "";
        public string postaladdress = "";
    }

    [Serializable]
    public class p_reserve
    {
        public int id;
        public int showid;
        public DateTime date;
        public string origin = "";
        public string types = "";
        public string tpayd = "";
        public string printed = "";
        public string refunded = "";
    }

    [Serializable]
    public class p_agenda
    {
        public int id;
        public string title = "";
        public string content = "";
        public DateTime dtfirststart;
        public DateTime dtfirstend;
        public DateTime dtstart;
        public DateTime dtend;
        public int roomid;
        public int creatorid;
    }

    [Serializable]
    public class p_pm
    {
        public int id;
        public string title = "";
        public double fixedvalue;
    }

    [Serializable]
    public class p_journal
    {
        public int id;
        public DateTime timestamp;
        public double ht;
        public double ttva;
        public double tva;
        public double ttc;
        public string mp = "";
        public string spectacle = "";
        public string reason = "";
    }

    [Serializable]
    public class p_company
    {
        public int id;
        public string infocontrat1 = "";
        public string infocontrat2 = "";
        public string infocontrat3 = "";
        public string infocontrat4 = "";
        public string infocontrat5 = "";
        public string infocontrat6 = "";
        public string infocontrat7 = "";
    }

    /// <summary>
    /// One entry of the cash follow-up (suivi caisse).
    /// </summary>
    [Serializable]
    public class p_sc
    {
        public int id;
        public DateTime timestamp;
        public double amount;
    }

    public List<p_show> p_shows = new();
    public List<p_user> p_users = new();
    public List<p_room> p_rooms = new();
    public List<p_reserve> p_reserves = new();
    public List<p_agenda> p_agendas = new();
    public List<p_pm> p_pms = new();
    public List<p_journal> p_journaux = new();
    public List<p_company> p_companies = new();
    public List<p_sc> p_scs = new();

    /// <summary>
    /// True from send until the reply arrives; while it is set, every send returns -1 and posts
    /// nothing.
    /// </summary>
    bool busy;

    public static bool checkstatus(string s, string name)
    {
        // A status is a ;-separated list, and a name must match one entry exactly: "ALL;ACTOR"
        // holds ACTOR but not ACT, and a null status holds nothing.
        return s != null && Array.IndexOf(s.Split(';'), name) >= 0;
    }

    public static bool checkstatus(string s, string[] names)
    {
        // True if any of the names is held; an empty array gives false.
        return names.Any(name => checkstatus(s, name));
    }

    int send(string op, Dictionary<string, string> fields)
    {
        if (busy)
            return -1;
        // busy is set before the coroutine starts because StartCoroutine runs dosend up to its
        // first yield at once.
        busy = true;
        StartCoroutine(dosend(op, fields));
        return 0;
    }

    IEnumerator dosend(string op, Dictionary<string, string> fields)
    {
        using (UnityWebRequest www = UnityWebRequest.Post(url + op, fields))
        {
            yield return www.SendWebRequest();
            // Cleared before the events are raised, so a handler can send its next request
            // straight away.
            busy = false;
            if (www.result == UnityWebRequest.Result.Success)
                OnSuccess?.Invoke(www.downloadHandler.text);
            else
                OnError?.Invoke(www.error + " " + www.downloadHandler.text);
        }
    }

    int list(string table, int owner, string where = "")
    {
        // An empty where means no filter; the owner travels as decimal text.
        return send("list", new Dictionary<string, string> { { "table", table }, { "owner", owner.ToString() }, { "where", where } });
    }

    public int getsc(int owner)
    {
        return list("sc", owner);
    }

    public int getrooms(int owner, bool b)
    {
        return list("rooms", owner);
    }

    public int getusers(int owner)
    {
        return list("users", owner);
    }

    public int getshows(int owner, bool b)
    {
        return list("shows", owner);
    }

    public int getcompanies(int owner)
    {
        return list("companies", owner);
    }

    public int gettransactions(int owner, bool b)
    {
        return list("journaux", owner);
    }

    public int getpms(int owner)
    {
        return list("pms", owner);
    }

    public int getagenda(int owner, bool b)
    {
        return list("agendas", owner);
    }

    /// <summary>
    /// The reservations that the SQL filter where selects, e.g. "showid IN (3,4)".
    /// </summary>
    public int getreserves2(string where, int owner, bool b)
    {
        return list("reserves", owner, where);
    }

    public int addagenda(p_agenda ag, int owner)
    {
        return send("add", tofields(ag, "agendas", owner));
    }

    /// <summary>
    /// Stores the booking; a creatorid of -1 deletes it.
    /// </summary>
    public int updateagenda(p_agenda ag, int owner)
    {
        // Both operations send every public field of the booking, id and creatorid included.
        return send(ag.creatorid == -1 ? "delete" : "update", tofields(ag, "agendas", owner));
    }

    public int setglobal(string name, string value)
    {
        return send("setglobal", new Dictionary<string, string> { { "name", name }, { "value", value } });
    }

    public int getglobal(string name)
    {
        return send("getglobal", new Dictionary<string, string> { { "name", name } });
    }

    /// <summary>
    /// Sign-in; the reply is the account's id, owner and status.
    /// </summary>
    public int getlogin(string name, string password)
    {
        return send("login", new Dictionary<string, string> { { "name", name }, { "password", password } });
    }

    static Dictionary<string, string> tofields(object o, string table, int owner)
    {
        // Every public field is added after table and owner, id included. DateTimes become
        // year-month-day hours:minutes:seconds on a 24-hour clock, and other values use invariant
        // culture, so a double 1.5 is sent as 1.5 and never 1,5.
        Dictionary<string, string> res = new Dictionary<string, string> { { "table", table }, { "owner", owner.ToString() } };
        foreach (FieldInfo f in o.GetType().GetFields())
        {
            object v = f.GetValue(o);
            res[f.Name] = v is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        return res;
    }

    /// <summary>
    /// The fields of one reply line, e.g. "id=3&amp;status=ALL%3BACTOR" gives id 3 and status
    /// "ALL;ACTOR".
    /// </summary>
    public static Dictionary<string, string> parsefields(string line)
    {
        Dictionary<string, string> res = new Dictionary<string, string>();
        // Trim drops a trailing \r. Pairs with no '=' or an empty name are skipped, and only the
        // first '=' splits, so values may contain '='. A repeated name keeps its last value, and a
        // blank line gives an empty dictionary.
        foreach (string pair in line.Trim().Split('&'))
        {
            int p = pair.IndexOf('=');
            if (p > 0)
                res[Uri.UnescapeDataString(pair.Substring(0, p))] = Uri.UnescapeDataString(pair.Substring(p + 1));
        }
        return res;
    }

    static List<T> parse<T>(string s) where T : new()
    {
        List<T> res = new List<T>();
        // Blank lines, including the one left by a trailing newline, give no fields and so no row.
        foreach (string line in s.Split('\n'))
        {
            Dictionary<string, string> fields = parsefields(line);
            if (fields.Count == 0)
                continue;
            T o = new T();
            foreach (KeyValuePair<string, string> kv in fields)
            {
                FieldInfo f = typeof(T).GetField(kv.Key);
                if (f != null)
                    f.SetValue(o, f.FieldType == typeof(DateTime) ? DateTime.Parse(kv.Value, CultureInfo.InvariantCulture) : Convert.ChangeType(kv.Value, f.FieldType, CultureInfo.InvariantCulture));
            }
            res.Add(o);
        }
        return res;
    }

    public void parsesc(string s)
    {
        p_scs = parse<p_sc>(s);
    }

    public void parserooms(string s)
    {
        p_rooms = parse<p_room>(s);
    }

    public void parseusers(string s)
    {
        p_users = parse<p_user>(s);
    }

    public void parseshows(string s)
    {
        p_shows = parse<p_show>(s);
    }

    public void parsecompanies(string s)
    {
        p_companies = parse<p_company>(s);
    }

    public void parsejournaux(string s)
    {
        p_journaux = parse<p_journal>(s);
    }

    public void parsepms(string s)
    {
        p_pms = parse<p_pm>(s);
    }

    public void parseagendas(string s)
    {
        p_agendas = parse<p_agenda>(s);
    }

    public void parsereserves(string s, bool append)
    {
        // Appending lets the replies of several requests collect in one list; otherwise the list
        // is replaced.
        if (append)
            p_reserves.AddRange(parse<p_reserve>(s));
        else
            p_reserves = parse<p_reserve>(s);
    }

    public void sortshowbydate()
    {
        // OrderBy keeps rows of equal time in their current order, and a new list replaces the old
        // one, so positions from the getXposfromid helpers change.
        p_shows = p_shows.OrderBy(x => x.dt).ToList();
    }

    public int getshowposfromid(int id)
    {
        // A position in the current list, or -1; it holds only until that list is parsed or sorted
        // again.
        return p_shows.FindIndex(x => x.id == id);
    }

    public int getroomposfromid(int id)
    {
        return p_rooms.FindIndex(x => x.id == id);
    }

    public int getuserposfromid(int id)
    {
        return p_users.FindIndex(x => x.id == id);
    }

    public int getreserveposfromid(int id)
    {
        return p_reserves.FindIndex(x => x.id == id);
    }

    public int getagendaposfromid(int id)
    {
        return p_agendas.FindIndex(x => x.id == id);
    }
}
