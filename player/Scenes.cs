// The host's part, in place of the Unity player: builds each scene of the theatre in code, with
// the objects, components and references that the inspector would set.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Maything.UI.CalendarSchedulerUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Scene names by build index, matching the cases of Build from 0 to 6; the menu scene prints
    /// the entries from index 2 on, which leaves out login and menu themselves.
    /// </summary>
    public static readonly string[] names = { "login", "menu", "stats2", "theagenda", "testpcloud", "teamlist", "status" };
    /// <summary>
    /// Set once by Init and copied into the pcloud that each Build call creates.
    /// </summary>
    static string url;

    /// <summary>
    /// Keeps the backend's URL for the pcloud of each scene, lays the contract tool and its
    /// templates where stats2 looks for them, and hands scene loading to Build.
    /// </summary>
    public static void Init(string url)
    {
        Scenes.url = url;
        // From here on the engine loads scenes by calling Build with their index, so Init must run
        // before any scene is opened.
        Engine.sceneloader = Build;
        // The theatre's machines run in French: stats2 reads with the current culture the dates it
        // writes in fr-FR.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("fr-FR");

        // stats2 joins the Windows-style path as written: on this machine it names one file.
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        string tools = Application.streamingAssetsPath + "\\Release\\net8.0\\";
        // Writes a shell script under the name the report expects; it runs pdf.dll through dotnet
        // and passes every argument on unchanged.
        File.WriteAllText(tools + "pdf.exe", "#!/bin/sh\nexec dotnet \"" + Path.Combine(AppContext.BaseDirectory, "pdf.dll") + "\" \"$@\"\n");
        // 0x1ed is 493, octal 755: read, write and execute for the owner, read and execute for
        // group and others, so the script can be launched.
        File.SetUnixFileMode(tools + "pdf.exe", (UnixFileMode)0x1ed);
        // The final true overwrites any copy left in the folder, so calling Init again does not
        // fail on files that already exist.
        foreach (string template in new[] { "contratcomedien.txt", "contratregisseur.txt" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, "templates", template), tools + template, true);
    }

    /// <summary>
    /// Creates a new active object holding only the component T; with no parent it sits at the root
    /// of the scene.
    /// </summary>
    static T add<T>(string name, Transform parent = null) where T : Component
    {
        return empty(name, true, parent).AddComponent<T>();
    }

    /// <summary>
    /// Passing active as false creates an object that starts hidden, as the event panel of the
    /// agenda does.
    /// </summary>
    static GameObject empty(string name, bool active = true, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Options are labelled with their indexes, so count 11 gives "0" to "10"; with count 0 the
    /// list is empty until a script fills it.
    /// </summary>
    static Dropdown dropdown(string name, Transform parent, int count = 0)
    {
        Dropdown dd = add<Dropdown>(name, parent);
        dd.captionText = add<Text>("caption", dd.transform);
        dd.options = Enumerable.Range(0, count).Select(i => new Dropdown.OptionData(i.ToString())).ToList();
        return dd;
    }

    /// <summary>
    /// Same as dropdown, but builds the TMP_Dropdown kind with a TMP_Text caption.
    /// </summary>
    static TMP_Dropdown tmpdropdown(string name, Transform parent = null, int count = 0)
    {
        TMP_Dropdown dd = add<TMP_Dropdown>(name, parent);
        dd.captionText = add<TMP_Text>("caption", dd.transform);
        dd.options = Enumerable.Range(0, count).Select(i => new TMP_Dropdown.OptionData(i.ToString())).ToList();
        return dd;
    }

    /// <summary>
    /// The date dropdown gets a TMP_Text child as its textBox.
    /// </summary>
    static CalendarDropdown calendardropdown(string name, Transform parent)
    {
        CalendarDropdown cd = add<CalendarDropdown>(name, parent);
        cd.textBox = add<TMP_Text>("text", cd.transform);
        return cd;
    }

    /// <summary>Builds scene n with a pcloud of its own, as each Unity scene holds its own objects.</summary>
    public static void Build(int n)
    {
        // Every scene gets its own fresh cloud; an index outside 0 to 6 builds only this cloud.
        pcloud cloud = add<pcloud>("cloud");
        cloud.url = url;
        switch (n)
        {
            case 0:
                login l = add<login>("login");
                l.username = add<InputField>("username");
                l.password = add<InputField>("password");
                l.message = add<Text>("message");
                l.cloud = cloud;
                break;
            case 1:
                Console.WriteLine("Menu : " + string.Join(", ", names.Skip(2)));
                break;
            case 2:
                stats2 s = add<stats2>("stats2");
                s.cloud = cloud;
                s.results = add<TMP_InputField>("results");
                s.resultsbasictext = add<TMP_InputField>("resultsbasictext");
                // Hidden, so this field is only shown if a script activates it.
                s.resultsbasictext.gameObject.SetActive(false);
                s.backbutton = empty("backbutton");
                s.copybutton = empty("copybutton");
                s.showfilter = add<InputField>("showfilter");
                s.roomfilter = add<InputField>("roomfilter");
                s.startdatefilter = add<InputField>("startdatefilter");
                s.enddatefilter = add<InputField>("enddatefilter");
                // Seventeen options, "0" to "16", one for each report index that the type dropdown
                // can select.
                s.type = tmpdropdown("type", null, 17);
                s.ddemetteurcontrat = tmpdropdown("ddemetteurcontrat");
                s.suivicaisse = empty("suivicaisse");
                s.validatecaisse = empty("validatecaisse");
                break;
            case 3:
                theagenda a = add<theagenda>("agenda");
                a.cloud = cloud;
                a.waitpanel = empty("waitpanel");
                a.calendar = add<CalendarSchedulerUI>("calendar");
                // Selecting an item through the calendar's selectitem now calls the agenda's
                // itemchange, just as a click would.
                a.calendar.onitemselected = a.itemchange;
                a.filterdd = tmpdropdown("filterdd");
                a.setroomdd = tmpdropdown("setroomdd");
                a.addeventbutton = empty("addeventbutton");
                a.point = new Sprite();
                // The panel starts inactive, and the fields below are parented to it, so they stay
                // hidden until the panel is shown.
                a.eventpanel = empty("eventpanel", false);
                Transform panel = a.eventpanel.transform;
                a.dddate = calendardropdown("dddate", panel);
                a.hour = add<TMP_InputField>("hour", panel);
                a.minute = add<TMP_InputField>("minute", panel);
                a.title = add<TMP_InputField>("title", panel);
                a.content = add<TMP_InputField>("content", panel);
                a.duration = add<TMP_InputField>("duration", panel);
                a.weeklyrepeat = add<Toggle>("weeklyrepeat", panel);
                a.repeatuntil = calendardropdown("repeatuntil", panel);
                a.okbutton = empty("okbutton", true, panel);
                a.deletebutton = empty("deletebutton", true, panel);
                break;
            case 4:
                add<testpcloud>("testpcloud").cloud = cloud;
                break;
            case 5:
                teamlist t = add<teamlist>("team");
                t.cloud = cloud;
                t.saves = "";
                t.itemsparent = empty("items");
                // Built with a RectTransform from the start and left without a parent.
                t.contentrc = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
                // The row prefab, kept inactive outside the rows.
                teamref row = add<teamref>("row");
                // The row stays inactive and becomes t.itemmodel, the model that the list's rows
                // are made from.
                row.gameObject.SetActive(false);
                row.tlist = t;
                row.ddpeople = dropdown("ddpeople", row.transform);
                // Eleven mode options, "0" to "10".
                row.ddmode = dropdown("ddmode", row.transform, 11);
                row.ifvalue = add<InputField>("ifvalue", row.transform);
                row.ddfunction = dropdown("ddfunction", row.transform);
                row.tgok = add<Toggle>("tgok", row.transform);
                t.itemmodel = row.gameObject;
                // The show's editor that holds the team editor loads the account's people; it is
                // not in this version, so the scene loads them.
                Action<string> loaded = null;
                // The handler removes itself before parsing, so it reacts to one success only and
                // later replies of this cloud are not parsed again; it is declared null first so
                // the lambda can refer to itself.
                loaded = reply => { cloud.OnSuccess -= loaded; cloud.parseusers(reply); };
                // It subscribes before getusers is called, so the reply cannot arrive with no
                // handler attached.
                cloud.OnSuccess += loaded;
                cloud.getusers(login.loginowner);
                break;
            case 6:
                status st = add<status>("status");
                // One Toggle child of the status object for each right, named after that right.
                foreach (string right in new[] { "ALL", "RRESA", "SRESA", "ARESA", "XRESA", "ASHOW", "XSHOW", "STATS", "STATS2", "ACTOR", "REGIS", "AUTHOR", "DIRECTOR", "CASHIER" })
                    add<Toggle>(right, st.transform);
                break;
        }
    }
}
