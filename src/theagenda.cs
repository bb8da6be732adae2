/*
 * Shows shows and agenda events on a calendar and edits agenda events. reload chains three
 * requests on the shared pcloud events, agendas then shows then rooms; each success handler parses
 * its reply, swaps in the next step's handlers and sends the next request. Once rooms arrive,
 * filldd fills the room dropdowns and fill draws the calendar. The edit panel builds a p_agenda
 * and sends it through addagenda or updateagenda, and a successful write reloads. Each request
 * subscribes its handlers first and removes them on reply or on a negative return.
 */
using System.Collections.Generic;
using UnityEngine;
using Maything.UI.CalendarSchedulerUI;
using System;
using System.Net.Http;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;

public class theagenda : MonoBehaviour
{
    public pcloud cloud;
    /// <summary>
    /// Last seen screen size; Update compares it each frame to redraw the calendar cells after a
    /// resize.
    /// </summary>
    private int previousWidth;
    private int previousHeight;

    public GameObject waitpanel;
    public CalendarSchedulerUI calendar;
    public TMP_Dropdown filterdd;
    public TMP_Dropdown setroomdd;
    /// <summary>
    /// Room colours, picked by (room - 1) mod 5 in fill and by dropdown index mod 5 in filldd; for
    /// example room 7 gives index 1, green.
    /// </summary>
    List<Color> cols = new List<Color>() { Color.red, Color.green, Color.yellow, Color.cyan, Color.magenta };

    public GameObject eventpanel;
    public CalendarDropdown dddate;
    public TMP_InputField hour;
    public TMP_InputField minute;
    public TMP_InputField title;
    public TMP_InputField content;
    public TMP_InputField duration;
    public CalendarDropdown repeatuntil;
    public Toggle weeklyrepeat;
    /// <summary>
    /// Id of the agenda being edited, or -1 while adding; onok chooses updateagenda or addagenda by
    /// it.
    /// </summary>
    int editingevent;

    public GameObject addeventbutton;
    public GameObject deletebutton;
    public GameObject okbutton;

    public Sprite point;
    /// <summary>
    /// Set in Start and consumed by the first Update, which switches the calendar to week mode
    /// once.
    /// </summary>
    bool pleasesetweekmode = false;

    void Start()
    {
        this.previousWidth = Screen.width;
        this.previousHeight = Screen.height;
        this.calendar.day = DateTime.Now.Day;
        this.calendar.month = DateTime.Now.Month;
        this.calendar.year = DateTime.Now.Year;
        waitpanel.SetActive(true);
        reload();
        pleasesetweekmode = true;
    }

    public void addevent()
    {
        // A day of -1 means no day is selected; Update also hides the add button then.
        if (calendar.day == -1)
            return;
        editingevent = -1;
        dddate.day = calendar.day;
        dddate.month = calendar.month;
        dddate.year = calendar.year;
        dddate.textBox.text = calendar.day.ToString() + "-" + calendar.month.ToString() + "-" + calendar.year.ToString();
        hour.text = "12";
        minute.text = "00";
        duration.text = "60";
        title.text = "";
        content.text = "";
        setroomdd.value = -1;
        weeklyrepeat.isOn = false;
        this.repeatuntil.gameObject.SetActive(false);
        okbutton.SetActive(true);
        deletebutton.SetActive(false);
        eventpanel.SetActive(true);
    }

    public void editevent(int pos)
    {
        editingevent = cloud.p_agendas[pos].id;
        dddate.day = cloud.p_agendas[pos].dtfirststart.Day;
        dddate.month = cloud.p_agendas[pos].dtfirststart.Month;
        dddate.year = cloud.p_agendas[pos].dtfirststart.Year;
        hour.text = cloud.p_agendas[pos].dtfirststart.Hour.ToString();
        minute.text = cloud.p_agendas[pos].dtfirststart.Minute.ToString("00");
        // Duration is end minus start in whole minutes, so 10:00 to 11:30 shows 90.
        TimeSpan duree = cloud.p_agendas[pos].dtfirstend - cloud.p_agendas[pos].dtfirststart;
        duration.text = ((int)duree.TotalMinutes).ToString();
        title.text = cloud.p_agendas[pos].title;
        content.text = cloud.p_agendas[pos].content;
        // Repeat is inferred from dtend being after dtstart, the same test fill uses to draw
        // weekly copies.
        weeklyrepeat.isOn = cloud.p_agendas[pos].dtend > cloud.p_agendas[pos].dtstart;
        this.repeatuntil.gameObject.SetActive(weeklyrepeat.isOn);
        repeatuntil.year = cloud.p_agendas[pos].dtend.Year;
        repeatuntil.month = cloud.p_agendas[pos].dtend.Month;
        repeatuntil.day = cloud.p_agendas[pos].dtend.Day;

        // The room dropdown index is roomid - 1, the reverse of onok's + 1; roomid -1 leaves the
        // dropdown as it was.
        if (cloud.p_agendas[pos].roomid != -1)
            setroomdd.value = cloud.p_agendas[pos].roomid - 1;

        
        // Only the creator or a login with ALL status gets the save and delete buttons; others see
        // the panel read-only.
        if (cloud.p_agendas[pos].creatorid == login.loginid || pcloud.checkstatus(login.loginstatus, "ALL"))
        {
            deletebutton.SetActive(true);
            okbutton.SetActive(true);
        } else
        {
            deletebutton.SetActive(false);
            okbutton.SetActive(false);
        }
        eventpanel.SetActive(true);
    }

    public void writeagendaok(string s)
    {
        cloud.OnSuccess -= writeagendaok;
        cloud.OnError -= writeagendaerr;

        // fill redraws from the cached lists now, and the reload chain redraws again once rooms
        // arrive.
        this.waitpanel.SetActive(true);
        reload();
        fill();
    }

    public void writeagendaerr(string s)
    {
        cloud.OnSuccess -= writeagendaok;
        cloud.OnError -= writeagendaerr;
    }

    public void repeatuntilchanged()
    {
        // Turning repeat on resets its end to today.
        if (weeklyrepeat.isOn)
        {
            this.repeatuntil.gameObject.SetActive(true);
            this.repeatuntil.year = DateTime.Now.Year;
            this.repeatuntil.month = DateTime.Now.Month;
            this.repeatuntil.day = DateTime.Now.Day;
        }
        else
        {
            this.repeatuntil.gameObject.SetActive(false);
        }


    }

    public void onok()
    {
        pcloud.p_agenda ag = new pcloud.p_agenda();
        ag.title = title.text;
        ag.content = content.text;
        uint h = 0;
        uint m = 0;
        uint d = 60;
        uint.TryParse(hour.text, out h);
        uint.TryParse(minute.text, out m);
        uint.TryParse(duration.text, out d);
        // Hour and minute go straight into DateTime, so values such as 24 or 60 make the
        // constructor throw.
        ag.dtfirststart = new DateTime(dddate.year, dddate.month, dddate.day, (int)h, (int)m, 0);
        ag.dtfirstend = ag.dtfirststart + new TimeSpan(0, (int)d, 0);
        ag.roomid = setroomdd.value + 1;
        ag.creatorid = login.loginid;
        if (weeklyrepeat.isOn)
        {
            // Ending at 23:59:59 keeps an occurrence on the last day: fill draws dates strictly
            // before dtend, and 14:00 on that day is before 23:59:59.
            ag.dtend = new DateTime(repeatuntil.year, repeatuntil.month, repeatuntil.day, 23, 59, 59);
        }
        else ag.dtend = ag.dtstart;

        eventpanel.SetActive(false);
        // Handlers go on before the request, and a negative return removes them again.
        cloud.OnSuccess += writeagendaok;
        cloud.OnError += writeagendaerr;
        if (editingevent != -1)
        {
            ag.id = editingevent;

            if (cloud.updateagenda(ag, login.loginowner) < 0)
            {
                cloud.OnSuccess -= writeagendaok;
                cloud.OnError -= writeagendaerr;
            }
        }
        else
        {
            if (cloud.addagenda(ag, login.loginowner) < 0)
            {
                cloud.OnSuccess -= writeagendaok;
                cloud.OnError -= writeagendaerr;
            }
        }
    }

    public void oncancel()
    {
        eventpanel.SetActive(false);
    }

    public void ondelete()
    {
        pcloud.p_agenda ag = new pcloud.p_agenda();
        ag.title = title.text;
        ag.content = content.text;
        uint h = 0;
        uint m = 0;
        uint d = 60;
        uint.TryParse(hour.text, out h);
        uint.TryParse(minute.text, out m);
        uint.TryParse(duration.text, out d);
        ag.dtfirststart = new DateTime(dddate.year, dddate.month, dddate.day, (int)h, (int)m, 0);
        ag.dtfirstend = ag.dtfirststart + new TimeSpan(0, (int)d, 0);
        ag.roomid = setroomdd.value + 1;
        // Deletion is sent as an update of the same id with creatorid -1.
        ag.creatorid = -1;

        eventpanel.SetActive(false);
        cloud.OnSuccess += writeagendaok;
        cloud.OnError += writeagendaerr;

        ag.id = editingevent;

        if (cloud.updateagenda(ag, login.loginowner) < 0)
        {
            cloud.OnSuccess -= writeagendaok;
            cloud.OnError -= writeagendaerr;
        }

        eventpanel.SetActive(false);
    }

    public void itemchange()
    {
        // Calendar items carry an agenda id; shows are added with -1, so picking a show opens no
        // panel.
        int dtid = calendar.daysControl.selectedItem.data.dtid;
        if (dtid != -1)
        {
            int pos = cloud.getagendaposfromid(dtid);
            if (pos >= 0)
            {
                editevent(pos);
            }
        }
    }

    public void datetimechange(DateTime dt)
    {
        this.calendar.day = dt.Day;
    }
    void fill()
    {
        calendar.ClearItems();
        int i;
        // n is a bit mask over room numbers: room r passes when bit r - 1 is set, so n = 5 shows
        // rooms 1 and 3.
        int n = filterdd.value;

        for (i = 0; i < cloud.p_shows.Count; i++)
        {
            if (((1 << (cloud.p_shows[i].room - 1)) & n) == 0)
                continue;
            Color col = cols[(cloud.p_shows[i].room - 1) % cols.Count];
            // Items are labelled with the duration in minutes first, such as "90m " and then the
            // name.
            calendar.AddItem(new CalendarSchedulerData(cloud.p_shows[i].duree.ToString() + "m " + cloud.p_shows[i].showname, col, cloud.p_shows[i].dt.Year, cloud.p_shows[i].dt.Month, cloud.p_shows[i].dt.Day, false, cloud.p_shows[i].dt.Hour, cloud.p_shows[i].dt.Minute, "", -1));
        }
        for (i = 0; i < cloud.p_agendas.Count; i++)
        {
            TimeSpan duree = cloud.p_agendas[i].dtfirstend - cloud.p_agendas[i].dtfirststart;
            // Agendas with roomid 0 skip the filter and are drawn black.
            if (cloud.p_agendas[i].roomid != 0 && ((1 << (cloud.p_agendas[i].roomid - 1)) & n) == 0)
                continue;
            Color col = cloud.p_agendas[i].roomid == 0 ? Color.black : cols[(cloud.p_agendas[i].roomid - 1) % cols.Count];

            if (cloud.p_agendas[i].dtend > cloud.p_agendas[i].dtstart)
            {
                // One copy per week from the first start, each at the first start's hour and
                // minute, while the date is before dtend.
                for (DateTime thisdate = cloud.p_agendas[i].dtfirststart; thisdate < cloud.p_agendas[i].dtend; thisdate += new TimeSpan(7, 0, 0, 0))
                {
                    calendar.AddItem(new CalendarSchedulerData(((int)duree.TotalMinutes).ToString() + "m " + cloud.p_agendas[i].title, col, thisdate.Year, thisdate.Month, thisdate.Day, false, cloud.p_agendas[i].dtfirststart.Hour, cloud.p_agendas[i].dtfirststart.Minute, cloud.p_agendas[i].content, cloud.p_agendas[i].id));
                }
            }
            else
            {
                calendar.AddItem(new CalendarSchedulerData(((int)duree.TotalMinutes).ToString() + "m " + cloud.p_agendas[i].title, col, cloud.p_agendas[i].dtfirststart.Year, cloud.p_agendas[i].dtfirststart.Month, cloud.p_agendas[i].dtfirststart.Day, false, cloud.p_agendas[i].dtfirststart.Hour, cloud.p_agendas[i].dtfirststart.Minute, cloud.p_agendas[i].content, cloud.p_agendas[i].id));
            }
        }
    }

    void filldd()
    {
        int i;
        List<TMP_Dropdown.OptionData> opts = new List<TMP_Dropdown.OptionData>();

        for (i = 0; i < cloud.p_rooms.Count; i++)
        {
            // The same option list, with room short names and palette colours, feeds both the
            // filter and the room picker.
            TMP_Dropdown.OptionData OptionData = new TMP_Dropdown.OptionData(cloud.p_rooms[i].shortname, point, cols[i % cols.Count]);
            opts.Add(OptionData);
        }
        filterdd.options = opts;
        // Starts the filter at 1, which as a mask shows room 1 only.
        filterdd.value = 1;
        filterdd.gameObject.SetActive(true);

        setroomdd.options = opts;
    }
    void Update()
    {
        addeventbutton.SetActive(calendar.day != -1);
        if (this.pleasesetweekmode)
        {
            this.pleasesetweekmode = false;
            this.calendar.setweeksmode();
        }

        // On a size change the theme and cells are rebuilt for the current week.
        if (Screen.width != this.previousWidth || Screen.height != this.previousHeight)
        {
            previousWidth = Screen.width;
            previousHeight = Screen.height;
            this.calendar.daysControl.UpdateTheme();
            this.calendar.daysControl.updatecells(this.calendar.weeknum);
        }
    }

    public void onvaluechanged()
    {
        fill();
    }

    public void reload()
    {
        cloud.OnSuccess += getagendasok;
        cloud.OnError += getagendaserr;

        if (cloud.getagenda(login.loginowner, false) < 0)
        {
            this.waitpanel.SetActive(false);
            cloud.OnSuccess -= getagendasok;
            cloud.OnError -= getagendaserr;
        }
    }

    public void getagendasok(string s)
    {
        cloud.parseagendas(s);

        cloud.OnSuccess -= getagendasok;
        cloud.OnError -= getagendaserr;
        cloud.OnSuccess += getshowsok;
        cloud.OnError += getshowserr;

        if (cloud.getshows(login.loginowner, false) < 0)
        {
            waitpanel.SetActive(false);
            cloud.OnSuccess -= getshowsok;
            cloud.OnError -= getshowserr;
        }
    }

    public void getagendaserr(string s)
    {
        cloud.OnSuccess -= getagendasok;
        cloud.OnError -= getagendaserr;

        waitpanel.SetActive(false);
    }
    public void getshowsok(string s)
    {
        cloud.parseshows(s);

        cloud.OnSuccess -= getshowsok;
        cloud.OnError -= getshowserr;
        cloud.OnSuccess += getroomsok;
        cloud.OnError += getroomserr;

        // waitpanel is hidden here once the rooms request is sent, whether or not it started.
        if (cloud.getrooms(login.loginowner, false) < 0)
        {
            cloud.OnSuccess -= getroomsok;
            cloud.OnError -= getroomserr;
        }
        waitpanel.SetActive(false);

    }
    public void getshowserr(string s)
    {
        cloud.OnSuccess -= getshowsok;
        cloud.OnError -= getshowserr;
        waitpanel.SetActive(false);
    }
    public void getroomsok(string s)
    {
        cloud.parserooms(s);

        cloud.OnSuccess -= getroomsok;
        cloud.OnError -= getroomserr;

        // filldd runs first, so filterdd.value is set before fill reads it as the mask.
        filldd();
        fill();

    }
    public void getroomserr(string s)
    {
        cloud.OnSuccess -= getroomsok;
        cloud.OnError -= getroomserr;

        waitpanel.SetActive(false);
    }

    public void onback()
    {
        SceneManager.LoadScene(1);
    }
}
