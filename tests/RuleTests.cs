/*
 * Tests the rule helpers against one in-memory cloud. They cover how reservelist.toplacestr turns
 * a semicolon list of price indices into a ticket label with per-category and per-price tallies,
 * how reservelist.getcapacity finds a show's room capacity, and how pcloud.checkstatus matches
 * status names.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// Show 3 names room 7, which is how it reaches that room's capacity string; price 12,5 is
    /// written with a comma, yet the label expects 12.50.
    /// </summary>
    static pcloud cloud()
    {
        pcloud c = new GameObject("rules").AddComponent<pcloud>();
        c.p_rooms.Add(new pcloud.p_room { id = 7, capacity = "Places:100;Repas:30" });
        c.p_shows.Add(new pcloud.p_show { id = 3, room = 7, prices = "Plein:12,5:0:0;Réduit:8:0:0;Repas:20.5:1:1" });
        return c;
    }

    [Fact]
    public void ToplacestrCountsTheSelectedTicketsByCategoryAndPrice()
    {
        pcloud c = cloud();
        List<uint> places = new(), counts = new();
        List<double> amounts = new(), amounts2 = new();
        // Indices 0;1;2;0 pick Plein, Réduit, Repas and Plein; Réduit is left out of the label,
        // giving counts 2,0,1 and amounts 2×12.5=25, 0 and 20.5.
        string s = reservelist.toplacestr(c, 3, "0;1;2;0", ref places, ref amounts, ref amounts2, ref counts, "", "0;1", true, true, false, false);
        Assert.Equal("Plein 12.50€, Repas 20.50€, Plein 12.50€", s);
        Assert.Equal(new uint[] { 2, 1 }, places);
        Assert.Equal(new double[] { 25, 20.5 }, amounts2);
        Assert.Equal(new uint[] { 2, 0, 1 }, counts);
        Assert.Equal(new double[] { 25, 0, 20.5 }, amounts);

        places = new(); counts = new(); amounts = new(); amounts2 = new();
        // With this flag pattern only Réduit is kept, and the label is its bare name with no
        // price.
        Assert.Equal("Réduit", reservelist.toplacestr(c, 3, "0;1;2;0", ref places, ref amounts, ref amounts2, ref counts, "", "0;1", false, false, true, false));
        Assert.Equal(new uint[] { 0, 1, 0 }, counts);

        places = new(); counts = new(); amounts = new(); amounts2 = new();
        // Setting the last flag changes the tallies to places 3,0 and counts 2,1,0.
        reservelist.toplacestr(c, 3, "0;1;2;0", ref places, ref amounts, ref amounts2, ref counts, "", "", true, true, false, true);
        Assert.Equal(new uint[] { 3, 0 }, places);
        Assert.Equal(new uint[] { 2, 1, 0 }, counts);
        // The lists are not reset here, so only the returned label is checked: picking Repas alone
        // gives an empty string.
        Assert.Equal("", reservelist.toplacestr(c, 3, "2", ref places, ref amounts, ref amounts2, ref counts, "", "1", true, true, false, false));
    }

    [Fact]
    public void GetcapacityIsEmptyForAnUnknownShow()
    {
        pcloud c = cloud();
        Assert.Equal("Places:100;Repas:30", reservelist.getcapacity(c, 3));
        // An unknown show gives an empty string, not null.
        Assert.Equal("", reservelist.getcapacity(c, 5));
    }

    [Fact]
    public void CheckstatusMatchesWholeNames()
    {
        Assert.True(pcloud.checkstatus("ALL;STATS2", "STATS2"));
        // A prefix of a listed name does not match.
        Assert.False(pcloud.checkstatus("ALL;STATS2", "STATS"));
        Assert.True(pcloud.checkstatus("XRESA;REGIS", new[] { "ACTOR", "REGIS" }));
        Assert.False(pcloud.checkstatus("XRESA", new[] { "ACTOR", "REGIS" }));
        // Empty and null status lists both give false.
        Assert.False(pcloud.checkstatus("", "ALL"));
        Assert.False(pcloud.checkstatus(null, "ALL"));
    }
}
