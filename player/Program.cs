// The host's part, in place of the Unity player: runs the frame loop about 60 times a second and
// takes typed commands, one a line, as a person's clicks and typing (see Execute).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Player
{
    const string help = "open <scène> | set <objet>[.membre] <valeur> | choose <objet> <n> | tick <objet> on|off | press <objet>.<méthode> [arguments] | print <objet>[.membre] | clipboard | wait <secondes> | quit";

    static void Main()
    {
        string port = Environment.GetEnvironmentVariable("THEATRE_PORT") ?? "8765";
        Scenes.Init(Environment.GetEnvironmentVariable("THEATRE_CLOUD_URL") ?? "http://127.0.0.1:" + port + "/");
        SceneManager.LoadScene(0);
        Console.WriteLine(help);

        // Lines are read on a separate thread, so a ReadLine waiting for input never stops the
        // frames. CompleteAdding at end of input lets the loop end, and IsBackground keeps a
        // blocked read from holding the process open.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        DateTime resume = DateTime.Now;
        // IsCompleted is true only once input has ended and every line was taken, so the loop also
        // outlasts a final wait.
        while (!lines.IsCompleted || DateTime.Now < resume)
        {
            Engine.Frame();
            // At most one command runs per frame and none before resume, so frames go on during a
            // wait; TryTake never blocks.
            if (DateTime.Now >= resume && lines.TryTake(out string command))
            {
                try
                {
                    // E.g. "wait 2" returns 2 and holds the next command for two seconds, roughly
                    // 120 frames.
                    resume = DateTime.Now.AddSeconds(Execute(command));
                }
                catch (Exception e)
                {
                    // Members called by reflection wrap their errors in TargetInvocationException,
                    // so the inner message is shown; the loop carries on with resume unchanged.
                    Console.WriteLine("? " + (e.InnerException ?? e).Message);
                }
            }
            Thread.Sleep(16);
        }
    }

    /// <summary>
    /// Runs one command between two frames and returns the seconds to wait before the next one.
    /// An object is named by its name, found depth first, then optionally "/name" or "/index" of a
    /// child below it (e.g. "items/1/ddpeople"); ".member" names a field, property or method of
    /// its components or of its children's ("text" when left out).
    /// </summary>
    public static double Execute(string line)
    {
        // At most three parts: the verb, the target, and the rest with its spaces kept, e.g. "set
        // title Good evening" gives rest "Good evening".
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return 0;
        string target = words.Length > 1 ? words[1] : "";
        string rest = words.Length > 2 ? words[2] : "";
        switch (words[0])
        {
            case "open":
                // A number is a scene index and anything else a scene name; an unknown name gives
                // -1, and the error lists the names.
                int n = int.TryParse(target, out int index) ? index : Array.IndexOf(Scenes.names, target);
                if (n < 0 || n >= Scenes.names.Length)
                    throw new ArgumentException("scènes : " + string.Join(", ", Scenes.names));
                SceneManager.LoadScene(n);
                // The scene starts before the next command, as it shows before a person can type.
                return 0.1;
            case "set":
                set(target, rest);
                break;
            case "choose":
                // Without ".member", the first object or component having a member called options
                // is used; dynamic binds value, options and captionText at run time.
                dynamic dd = find(target, "options").Item1;
                dd.value = int.Parse(rest);
                // An out-of-range number is still stored; the caption copies the option's text
                // only for an index inside the list.
                if (dd.value >= 0 && dd.value < dd.options.Count)
                    dd.captionText.text = dd.options[dd.value].text;
                break;
            case "tick":
                set(target + ".isOn", (rest != "off").ToString());
                break;
            case "press":
                (object o, MemberInfo m) = find(target, null);
                MethodInfo method = (MethodInfo)m;
                ParameterInfo[] ps = method.GetParameters();
                // A one-parameter method gets the whole rest, spaces included. Otherwise words
                // fill the parameters in order, e.g. "press form.add 3 4" passes 3 and 4; extra
                // words are dropped and too few raise an index error.
                string[] args = ps.Length == 1 ? new[] { rest } : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                object res = method.Invoke(o, ps.Select((p, i) => convert(args[i], p.ParameterType)).ToArray());
                if (method.ReturnType != typeof(void))
                    print(res);
                break;
            case "print":
                (object po, MemberInfo pm) = find(target, "text");
                print(pm is FieldInfo f ? f.GetValue(po) : ((PropertyInfo)pm).GetValue(po));
                break;
            case "clipboard":
                Console.WriteLine(GUIUtility.systemCopyBuffer);
                break;
            case "wait":
                return double.Parse(target, CultureInfo.InvariantCulture);
            case "quit":
                Environment.Exit(0);
                break;
            default:
                Console.WriteLine(help);
                break;
        }
        return 0;
    }

    /// <summary>
    /// Segments split on '/'. The first is a name found depth first among the scene's roots, a
    /// later number is a child index, and a later name is one found at any depth below. E.g.
    /// "items/1/ddpeople" takes items, its second child, then ddpeople under that.
    /// </summary>
    public static GameObject Find(string path)
    {
        GameObject found = null;
        foreach (string segment in path.Split('/'))
        {
            if (found != null && int.TryParse(segment, out int i))
                found = found.transform.GetChild(i).gameObject;
            else
                found = search(found == null ? Engine.Roots : children(found), segment);
            if (found == null)
                throw new ArgumentException("objet introuvable : " + segment);
        }
        return found;
    }

    static IEnumerable<GameObject> children(GameObject g)
    {
        return Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject);
    }

    /// <summary>
    /// Pre-order: each object is matched before its children and its whole subtree before the next
    /// sibling, so the first in hierarchy order wins; null when none matches.
    /// </summary>
    static GameObject search(IEnumerable<GameObject> gos, string name)
    {
        foreach (GameObject g in gos)
        {
            GameObject found = g.name == name ? g : search(children(g), name);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>The object or component, and its member, that "object.member" names.</summary>
    static (object, MemberInfo) find(string spec, string member)
    {
        // The text after the last dot names the member. The GameObject is tried first, then the
        // components of it and all its descendants, inactive ones too, in hierarchy order; the
        // first type with a public member of that name wins.
        int dot = spec.LastIndexOf('.');
        if (dot >= 0)
        {
            member = spec.Substring(dot + 1);
            spec = spec.Substring(0, dot);
        }
        GameObject go = Find(spec);
        foreach (object c in go.GetComponentsInChildren<Component>(true).Prepend<object>(go))
        {
            MemberInfo m = c.GetType().GetMember(member).FirstOrDefault();
            if (m != null)
                return (c, m);
        }
        throw new ArgumentException("membre introuvable : " + member);
    }

    static void set(string spec, string value)
    {
        (object o, MemberInfo m) = find(spec, "text");
        if (m is FieldInfo f)
            f.SetValue(o, convert(value, f.FieldType));
        else
            ((PropertyInfo)m).SetValue(o, convert(value, ((PropertyInfo)m).PropertyType));
    }

    static object convert(string value, Type type)
    {
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    static void print(object v)
    {
        if (v is IEnumerable list && !(v is string))
        {
            // One item per line: its own ToString when its type overrides it, otherwise its public
            // fields as name=value, e.g. "id=3 name=... shortname=..." for a p_room.
            foreach (object x in list)
                Console.WriteLine(x.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object) ? x.ToString()
                    : string.Join(" ", x.GetType().GetFields().Select(f => f.Name + "=" + Convert.ToString(f.GetValue(x), CultureInfo.InvariantCulture))));
        }
        else
            Console.WriteLine(v);
    }
}
