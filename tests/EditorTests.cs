/*
 * Exercises the team editor and the rights editor through Harness commands, and checks both the
 * widgets they draw and the strings they give back. A team is a string of rows split by ';'; each
 * row has five fields split by ':', and the first field is a person's id. The team tests publish
 * such a string, change rows through the dropdowns, and read the string back through getuis or
 * saves. The rights tests publish a status string, tick toggles, and check the string that getui
 * returns.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditorTests
{
    /// <summary>
    /// The people of a new owner, signed in, in the team editor that loads them: an actor, a
    /// technician, an author and director, and one with no role.
    /// </summary>
    static int[] people()
    {
        int owner = Harness.NewOwner();
        int[] ids =
        {
            Harness.Add(owner, "users", ("firstname", "Bruno"), ("status", "ACTOR")),
            Harness.Add(owner, "users", ("firstname", "Chloé"), ("status", "REGIS")),
            Harness.Add(owner, "users", ("firstname", "Paul"), ("status", "AUTHOR;DIRECTOR")),
            Harness.Add(owner, "users", ("firstname", "Zoé"), ("status", "CASHIER")),
        };
        Harness.SignIn(owner, "ALL");
        Harness.Run("open teamlist");
        // The team counts as loaded once its cloud finds the first person's id.
        Harness.Until(() => Harness.Get<teamlist>("team").cloud.getuserposfromid(ids[0]) >= 0);
        return ids;
    }

    static string saves => Harness.Get<teamlist>("team").saves;

    [Fact]
    public void TeamEditorDrawsEditsAndWritesBackTheTeam()
    {
        int[] p = people();
        // The published rows come back from getuis exactly as given, so drawing the team and
        // reading it back round-trip on this string.
        string team = $"{p[0]}:2:118:Comédien:1;{p[1]}:8:0:Régisseur:0;{p[2]}:0:12:Metteur en scène:1";
        Harness.Run("press team.publishpeoples " + team);
        Assert.Equal(3, Player.Find("items").transform.childCount);
        // Only three of the four people are offered in the people list.
        Assert.Equal(3, Harness.Get<Dropdown>("items/0/ddpeople").options.Count);
        // Paul's status AUTHOR;DIRECTOR gives exactly two functions, Auteur and Metteur en scène.
        Assert.Equal(new[] { "Auteur", "Metteur en scène" }, Harness.Get<Dropdown>("items/2/ddfunction").options.ConvertAll(o => o.text));
        Assert.Equal(team, Harness.Get<teamlist>("team").getuis());

        Harness.Run("press team.onadd", "press team.delete 1");
        // onadd appends the row 1:0:10:0:0, and delete 1 removes the second row, the Régisseur's.
        Assert.Equal($"{p[0]}:2:118:Comédien:1;{p[2]}:0:12:Metteur en scène:1;1:0:10:0:0", saves);
        Harness.Run("choose items/0/ddmode 3", "press items/0.refresh");
        // Mode 3 on the first row sets its third field from 118 to 0 and keeps the other fields.
        Assert.StartsWith($"{p[0]}:3:0:Comédien:1;", saves);
        Harness.Run("choose items/1/ddpeople 1", "press items/1.onuserselect", "press items/1.onchange");
        // Choosing the second person in row 1 puts Chloé's id there, with the Régisseur function
        // and a last field of 1, while the fields 0 and 12 stay as they were.
        Assert.Contains($";{p[1]}:0:12:Régisseur:1;", saves);
    }

    [Fact]
    public void RightsEditorTicksTheTogglesAndGivesTheShortestString()
    {
        Harness.Run("open status", "press status.refresh RRESA;SRESA;ASHOW");
        Assert.True(Harness.Get<Toggle>("ARESA").isOn);
        Harness.Run("tick XSHOW on", "tick STATS on");
        // RRESA and ASHOW are left out of the string once SRESA and XSHOW are in it.
        Assert.Equal("SRESA;XSHOW;STATS", Harness.Get<status>("status").getui());
        Harness.Run("press status.refresh RRESA;XSHOW");
        Assert.Equal("RRESA;XSHOW", Harness.Get<status>("status").getui());
    }

    [Fact]
    public void EditorRulesForStrangersAllAndReservationRights()
    {
        int[] p = people();
        // p[3] has no role, so that row comes back as p[0], with second field 0, an empty third
        // field and the Comédien function; delete 5 is past the last row and leaves both rows.
        Harness.Run($"press team.publishpeoples {p[3]}:1:50:Auteur:1;{p[2]}:1:50:Auteur:0", "press team.delete 5");
        Assert.Equal($"{p[0]}:0::Comédien:1;{p[2]}:1:50:Auteur:0", Harness.Get<teamlist>("team").getuis());

        Harness.Run("open status", "press status.refresh ALL;ACTOR");
        // ALL ticks STATS2 but not REGIS, and ALL;ACTOR comes back unchanged.
        Assert.True(Harness.Get<Toggle>("STATS2").isOn);
        Assert.False(Harness.Get<Toggle>("REGIS").isOn);
        Assert.Equal("ALL;ACTOR", Harness.Get<status>("status").getui());
        Harness.Run("press status.refresh XRESA");
        // XRESA ticks the three other reservation rights but not ASHOW, and XRESA alone is given
        // back.
        Assert.True(Harness.Get<Toggle>("RRESA").isOn && Harness.Get<Toggle>("SRESA").isOn && Harness.Get<Toggle>("ARESA").isOn);
        Assert.False(Harness.Get<Toggle>("ASHOW").isOn);
        Assert.Equal("XRESA", Harness.Get<status>("status").getui());
    }
}
