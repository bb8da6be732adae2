using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the scenes as the player builds them, against the backend stand-in that the README's
/// test command starts; each test's data belongs to an owner of its own.
/// </summary>
public static class Harness
{
    static readonly string url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("THEATRE_PORT") ?? "8765") + "/";
    static readonly HttpClient http = new HttpClient();

    /// <summary>What Debug.Log wrote, kept from the start of the run.</summary>
    public static readonly StringWriter log = new StringWriter();

    static Harness()
    {
        System.Console.SetOut(log);
        Scenes.Init(url);
    }

    public static int NewOwner() => Random.Shared.Next(1000, int.MaxValue);

    /// <summary>Sends a request to the backend and returns its reply.</summary>
    public static string Post(string op, params (string, object)[] fields)
    {
        HttpResponseMessage r = http.PostAsync(url + op, new FormUrlEncodedContent(fields.ToDictionary(f => f.Item1, f => Convert.ToString(f.Item2, CultureInfo.InvariantCulture)))).Result;
        string body = r.Content.ReadAsStringAsync().Result;
        Assert.True(r.IsSuccessStatusCode, body);
        return body;
    }

    /// <summary>Stores a row through the backend and returns its id.</summary>
    public static int Add(int owner, string table, params (string, object)[] fields)
    {
        return int.Parse(Post("add", fields.Append(("table", table)).Append(("owner", owner)).ToArray()));
    }

    /// <summary>Runs typed commands as the player does, one a frame, then lets a frame pass.</summary>
    public static void Run(params string[] commands)
    {
        foreach (string command in commands)
            Frames(1 + (int)(Player.Execute(command) * 60));
        Frames(1);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            Engine.Frame();
    }

    public static void Until(Func<bool> done, double seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "time out");
            Engine.Frame();
            Thread.Sleep(5);
        }
    }

    public static T Get<T>(string path) => Player.Find(path).GetComponentsInChildren<T>(true).First();

    /// <summary>Signs in through the sign-in screen with a new account of owner; returns its id.</summary>
    public static int SignIn(int owner, string status, string firstname = "Test")
    {
        string name = "u" + Random.Shared.Next();
        int id = Add(owner, "users", ("name", name), ("password", "pw"), ("status", status), ("firstname", firstname));
        Run("open login", "set username " + name, "set password pw", "press login.onlogin");
        Until(() => login.loginid == id);
        return id;
    }
}
