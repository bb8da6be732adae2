/*
 * Drives the agenda screen through Harness commands as a user would, and checks what its
 * CalendarSchedulerUI lists, reading each item either as date text or as its title. The first test
 * adds a booking with no day chosen, a one-off booking and a weekly one, then edits and deletes,
 * and checks that a long duration survives an edit. The second test checks which rooms' items each
 * filter choice shows, and that only an ALL account may change a booking made by someone else.
 * Each test works under a new owner, and every write is awaited with Harness.Until before anything
 * is asserted.
 */
using System.Linq;
using Maything.UI.CalendarSchedulerUI;
using TMPro;
using UnityEngine;
using Xunit;

public class AgendaTests
{
    static CalendarSchedulerUI calendar => Harness.Get<CalendarSchedulerUI>("calendar");

    /// <summary>
    /// Titles are matched by their end because the list puts a prefix before them, as in "60m Dans
    /// A". The booking of 3 June 2025 at 14:00 reads "2025-6-3 14:00": month and day are unpadded,
    /// and minutes are padded to two digits. An end match also catches longer titles, so
    /// "Résidence" also matches "Longue Résidence".
    /// </summary>
    static string[] items(string title) => calendar.items.Where(i => i.title.EndsWith(title)).Select(i => $"{i.year}-{i.month}-{i.day} {i.hour}:{i.minute:00}").ToArray();

    /// <summary>Opens the agenda and waits for its three loads.</summary>
    static void open()
    {
        Harness.Run("open theagenda");
        // A filter list that is no longer empty is taken as the sign that the agenda has loaded.
        Harness.Until(() => Harness.Get<TMP_Dropdown>("filterdd").options.Count > 0);
    }

    static void select(string title)
    {
        // The item index is found by title; when nothing matches, FindIndex gives -1, which is
        // pressed as it is.
        Harness.Run("press calendar.selectitem " + calendar.items.FindIndex(i => i.title.EndsWith(title)));
    }

    [Fact]
    public void BookingsAreAddedWeeklyEditedAndDeleted()
    {
        int owner = Harness.NewOwner();
        Harness.Add(owner, "rooms", ("name", "Salle A"), ("shortname", "A"));
        Harness.SignIn(owner, "ARESA");
        open();
        // With the day set to -1, pressing add leaves the event panel closed.
        Harness.Run("set calendar.day -1", "press agenda.addevent");
        Assert.False(Player.Find("eventpanel").activeSelf);

        Harness.Run("set calendar.day 3", "set calendar.month 6", "set calendar.year 2025", "press agenda.addevent", "set title Répétition", "set hour 14", "choose setroomdd 0", "press agenda.onok");
        Harness.Until(() => items("Répétition").Length == 1);
        Assert.Equal("2025-6-3 14:00", items("Répétition")[0]);

        // Day 3 of June 2025 is still chosen and no hour is set, so the weekly series starts on 3
        // June at 12:00 and repeats on 10 and 17 June; 24 June falls after the end date of 20 June
        // and is left out.
        Harness.Run("press agenda.addevent", "set title Cours", "tick weeklyrepeat on", "press agenda.repeatuntilchanged",
            "set repeatuntil.year 2025", "set repeatuntil.month 6", "set repeatuntil.day 20", "choose setroomdd 0", "press agenda.onok");
        Harness.Until(() => items("Cours").Length > 0);
        Assert.Equal(new[] { "2025-6-3 12:00", "2025-6-10 12:00", "2025-6-17 12:00" }, items("Cours"));

        select("Répétition");
        Assert.True(Player.Find("eventpanel").activeSelf);
        Assert.Equal("14", Harness.Get<TMP_InputField>("hour").text);
        Harness.Run("set title Répétition générale", "press agenda.onok");
        Harness.Until(() => items("Répétition générale").Length == 1);

        select("Répétition générale");
        Harness.Run("press agenda.ondelete");
        Harness.Until(() => items("Répétition générale").Length == 0);
        // Deleting the one-off booking leaves all three weekly items in place.
        Assert.Equal(3, items("Cours").Length);

        Harness.Run("press agenda.addevent", "set title Résidence", "set duration 1500", "choose setroomdd 0", "press agenda.onok");
        Harness.Until(() => items("Résidence").Length == 1);
        select("Résidence");
        Assert.Equal("1500", Harness.Get<TMP_InputField>("duration").text);
        Harness.Run("set title Longue Résidence", "press agenda.onok");
        Harness.Until(() => items("Longue Résidence").Length == 1);
        // The duration in minutes is put before the title in the list, so 1500 reads "1500m".
        Assert.Contains("1500m Longue Résidence", calendar.items.Select(i => i.title));
    }

    [Fact]
    public void FilterIsAMaskOfRoomsAndOnlyTheCreatorOrAllMayChange()
    {
        int owner = Harness.NewOwner();
        int r1 = Harness.Add(owner, "rooms", ("name", "Salle A"), ("shortname", "A"));
        int r2 = Harness.Add(owner, "rooms", ("name", "Salle B"), ("shortname", "B"));
        Harness.Add(owner, "shows", ("showname", "Dans A"), ("dt", "2025-06-02 20:00:00"), ("room", r1), ("duree", 60));
        Harness.Add(owner, "shows", ("showname", "Dans B"), ("dt", "2025-06-03 20:00:00"), ("room", r2), ("duree", 60));
        Harness.Add(owner, "agendas", ("title", "Réunion"), ("dtfirststart", "2025-06-04 09:00:00"), ("dtfirstend", "2025-06-04 10:00:00"), ("roomid", r2), ("creatorid", 0));

        Harness.SignIn(owner, "ARESA");
        open();
        // Only the room A show is listed at first, though room B's show and meeting belong to this
        // owner too.
        Assert.Equal(new[] { "60m Dans A" }, calendar.items.Select(i => i.title));
        Harness.Run("press agenda.addevent", "set title Sans salle", "press agenda.onok");
        Harness.Until(() => calendar.items.Count == 2);
        // A booking with no room is drawn black, and it is shown under every filter choice tried
        // here.
        Assert.Equal(Color.black, calendar.items[1].color);
        // Choice 2 shows only room B's items and choice 3 shows both rooms' items, as bits 1 and 2
        // of a mask would.
        Harness.Run("choose filterdd 2", "press agenda.onvaluechanged");
        Assert.Equal(new[] { "60m Dans B", "60m Réunion", "60m Sans salle" }, calendar.items.Select(i => i.title));
        Harness.Run("choose filterdd 3", "press agenda.onvaluechanged");
        Assert.Equal(4, calendar.items.Count);

        // The meeting's creatorid is 0, not this account, and ARESA alone gives no way to delete
        // it or save it.
        select("Réunion");
        Assert.False(Player.Find("deletebutton").activeSelf);
        Assert.False(Player.Find("okbutton").activeSelf);

        Harness.SignIn(owner, "ALL");
        // The agenda is opened again under the new status, and the filter is chosen again so that
        // room B's meeting can be selected.
        open();
        Harness.Run("choose filterdd 2", "press agenda.onvaluechanged");
        select("Réunion");
        Assert.True(Player.Find("deletebutton").activeSelf);
        Assert.True(Player.Find("okbutton").activeSelf);
    }
}
