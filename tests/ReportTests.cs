/*
 * Runs the stats2 reports through the screen as a signed-in person would, and checks their text
 * against totals worked out from two fixed data sets. xUnit builds ReportData and TourData once
 * for this class through IClassFixture and shares them across every test; each data set lives
 * under its own new owner. report signs in, sets the dates and the type, and presses refresh;
 * results then waits for the run to end and returns the text. Contracts are not read from the
 * screen but from the text files the run writes to the temporary folder. Amounts are written the
 * French way, with a decimal comma.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// One owner's data for the reports: two shows in March 2025 in two rooms, one of them paid by
/// cachet, a first show in February in a room of seats only, four reservations (one ticket
/// refunded, two duplicates), two payment methods, two journal entries, two people in the teams
/// and a company.
/// </summary>
public class ReportData
{
    public int owner = Harness.NewOwner();

    public ReportData()
    {
        // Only the Places figure of a capacity is used as the gauge: the SACEM sheet reports 100
        // for this room.
        int r1 = Harness.Add(owner, "rooms", ("name", "Grande salle"), ("shortname", "GS"), ("capacity", "Places:100;Repas:30;Boissons:50"));
        int r2 = Harness.Add(owner, "rooms", ("name", "Petite salle"), ("shortname", "PS"), ("capacity", "Places:40"));
        int r3 = Harness.Add(owner, "rooms", ("name", "Studio"), ("shortname", "ST"), ("capacity", "Places:20"));
        Harness.Add(owner, "shows", ("showname", "Gamma"), ("dt", "2025-02-01 20:00:00"), ("room", r3), ("prices", "Plein:8:0:0"), ("tva", "5.5"));
        int u1 = Harness.Add(owner, "users", ("firstname", "Bruno"), ("lastname", "Petit" + owner), ("status", "ACTOR"), ("titre", "M."), ("nationalite", "Française"), ("numss", "1"), ("numcongesspectacle", "2"), ("datenaissance", "01/01/1990"), ("lieunaissance", "Lyon"), ("postaladd", "Lyon"));
        int u2 = Harness.Add(owner, "users", ("firstname", "Chloé"), ("lastname", "Durand"), ("status", "REGIS"));
        // Amounts are written with either a comma or a dot. Repas and Boisson, whose third field
        // is 1 and 2, count in the ticket totals but not as places, and the cachet report leaves
        // them out.
        int s1 = Harness.Add(owner, "shows", ("showname", "Alpha"), ("dt", "2025-03-03 20:00:00"), ("room", r1), ("status", "cachet"), ("internalid", "A1"),
            ("prices", "Plein:11:0:0;Réduit:5,5:0:0;Repas:22:1:0;Boisson:3.3:2:0"), ("tva", "10"), ("dauteur", 10), ("peoples", u1 + ":2:118:Comédien:1;" + u2 + ":8:0:Régisseur:1"));
        int s2 = Harness.Add(owner, "shows", ("showname", "Beta"), ("dt", "2025-03-04 19:00:00"), ("room", r2), ("status", "location"), ("internalid", "B1"),
            ("prices", "Plein:21,1:0:0"), ("tva", "5.5"), ("peoples", u1 + ":10:0:Comédien:1"));
        int p1 = Harness.Add(owner, "pms", ("title", "Carte"), ("fixedvalue", 0));
        int p2 = Harness.Add(owner, "pms", ("title", "Chèque culture"), ("fixedvalue", 10));
        // Types index the show's prices: 11 + 11 + 5,5 + 22 + 3,3 = 52,8, paid as a single Carte
        // payment. Each payment starts with its amount and its payment-method id, split by $, and
        // payments are joined by ';'.
        Harness.Add(owner, "reserves", ("showid", s1), ("date", "2025-03-01 10:00:00"), ("origin", "web"), ("types", "0;0;1;2;3"), ("tpayd", "52.8$" + p1 + "$d$x"));
        // The second ticket is refunded, so this reservation counts 11 and one place; it is paid
        // 10 by Chèque culture and 1 by Carte.
        Harness.Add(owner, "reserves", ("showid", s1), ("date", "2025-03-02 10:00:00"), ("types", "0;0"), ("refunded", "0;1"), ("tpayd", "10$" + p2 + "$d$x;1$" + p1 + "$d$x"));
        Harness.Add(owner, "reserves", ("showid", s2), ("date", "2025-03-02 11:00:00"), ("origin", "web"), ("types", "0;0"), ("tpayd", "42.2$" + p1 + "$d$x"));
        // This has the same show and ticket types as the reservation above, but 15 is paid by
        // Chèque culture, whose fixed value is 10; the payment report flags both the amount and
        // the duplicate.
        Harness.Add(owner, "reserves", ("showid", s2), ("date", "2025-03-02 12:00:00"), ("origin", "web"), ("types", "0;0"), ("tpayd", "15$" + p2 + "$d$x"));
        Harness.Add(owner, "journaux", ("timestamp", "2025-03-01 12:00:00"), ("ttc", 52.8), ("reason", "Vente"));
        // Dated in April, outside every March range used here, so the journal report leaves it
        // out.
        Harness.Add(owner, "journaux", ("timestamp", "2025-04-02 12:00:00"), ("ttc", 5), ("reason", "Hors période"));
        Harness.Add(owner, "companies", ("infocontrat1", "Compagnie " + owner), ("infocontrat2", "b"), ("infocontrat3", "c"), ("infocontrat4", "d"), ("infocontrat5", "e"), ("infocontrat6", "f"), ("infocontrat7", "g"));
    }
}

/// <summary>
/// Another owner's data: four shows of one play in November 2026 in three rooms, priced at 5.5 %
/// and 0 %, two people in the teams and three reservations, one of them at midnight.
/// </summary>
public class TourData
{
    public int owner = Harness.NewOwner();

    public TourData()
    {
        foreach ((string name, string address) in new[] { ("Théâtre du Port", "4 quai Ouest, 29200 Brest"), ("Salle des Fêtes", "12 rue Haute, 29000 Quimper"), ("Halle aux Grains", "2 place du Marché, 29600 Morlaix") })
            Harness.Add(owner, "rooms", ("name", name), ("shortname", name.Substring(0, 3)), ("capacity", "Places:100;Repas:20;Boissons:40"), ("postaladdress", address));
        Func<string, string, int> user = (firstname, lastname) => Harness.Add(owner, "users", ("firstname", firstname), ("lastname", lastname + owner), ("titre", "x"), ("nationalite", "x"), ("numss", "x"), ("numcongesspectacle", "x"), ("datenaissance", "x"), ("lieunaissance", "x"), ("postaladd", "x"));
        int u1 = user("Lucie", "Garnier");
        int u2 = user("Hugo", "Lemaire");
        // The fourth price field picks a rate from the tva list, so Réduit is at 0 % and Plein at
        // 5.5 %, as the HT totals bear out.
        Func<string, int, string, int> show = (dt, room, peoples) => Harness.Add(owner, "shows", ("showname", "La Mouette"), ("dt", dt), ("room", room), ("status", "cachet"), ("prices", "Plein:20:0:0;Réduit:14:0:1"), ("tva", "5.5;0"), ("peoples", peoples));
        int s1 = show("2026-11-18 20:00:00", 1, u1 + ":10:0:Comédien:1;" + u2 + ":2:0:Régisseur:1");
        show("2026-11-22 20:30:00", 1, u1 + ":10:0:Comédien:1");
        int s3 = show("2026-11-23 15:00:00", 2, u1 + ":10:0:Comédien:1");
        show("2026-11-27 20:00:00", 3, u1 + ":10:0:Comédien:1");
        // Exactly at midnight: the daily report counts this reservation on 10 November and not on
        // the 9th.
        Harness.Add(owner, "reserves", ("showid", s1), ("date", "2026-11-10 00:00:00"), ("types", "0;0"));
        Harness.Add(owner, "reserves", ("showid", s1), ("date", "2026-11-10 14:00:00"), ("types", "0"));
        Harness.Add(owner, "reserves", ("showid", s3), ("date", "2026-11-11 09:00:00"), ("types", "0;1"));
        Harness.Add(owner, "companies", ("infocontrat1", "Tournée " + owner));
    }
}

public class ReportTests : IClassFixture<ReportData>, IClassFixture<TourData>
{
    readonly ReportData data;
    readonly TourData tour;

    public ReportTests(ReportData data, TourData tour)
    {
        this.data = data;
        this.tour = tour;
    }

    /// <summary>
    /// Runs report type as a person would, signed in with status to owner (data's by default), and
    /// returns its text.
    /// </summary>
    string report(int type, string status = "STATS2", string start = "01/03/2025 00:00:00", string end = "31/03/2025 23:59:59", int? owner = null)
    {
        Harness.SignIn(owner ?? data.owner, status);
        Harness.Run("open stats2");
        // Dates are written day/month/year; an empty end date is also accepted by the screen.
        Harness.Run("set startdatefilter " + start, "set enddatefilter " + end, "choose type " + type, "press stats2.refresh");
        return results();
    }

    /// <summary>The results once the run asked for has ended.</summary>
    static string results()
    {
        stats2 s = Harness.Get<stats2>("stats2");
        // pleaserefresh and inrefresh are private, so they are read by reflection. The wait needs
        // both flags false, so that a run that has been asked for but not yet started is not taken
        // as ended.
        Func<string, bool> flag = name => (bool)typeof(stats2).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);
        Harness.Until(() => !flag("pleaserefresh") && !flag("inrefresh"));
        return Harness.Get<TMP_InputField>("results").text;
    }

    /// <summary>The contract written since start for the person of that last name.</summary>
    static string contract(DateTime start, string lastname)
    {
        string text = null;
        // Any .txt file in the temporary folder, written since start and holding the person's Nom
        // line, is taken. The last name carries the owner, so contracts from other runs don't
        // match.
        Harness.Until(() => (text = new DirectoryInfo(Path.GetTempPath()).GetFiles("*.txt").Where(f => f.LastWriteTime >= start)
            .Select(f => File.ReadAllText(f.FullName)).FirstOrDefault(t => t.Contains("Nom : " + lastname))) != null);
        return text;
    }

    [Fact]
    public void TicketReportsLeaveRefundsOutAndFilterOnCachet()
    {
        string r = report(1);
        Assert.Contains("Remarque : des remboursements existent", r);
        // HT: Alpha's 63,80 TTC at 10 % is 58,00, and Beta's 84,40 at 5.5 % is 80,00. TTC 148,20
        // is 52,8 + 11 + 42,2 + 42,2, with the refunded ticket left out.
        Assert.Contains("Total global HT: 138,00€", r);
        Assert.Contains("Total global TTC: 148,20€", r);
        Assert.Contains("Total repas : 1 (22,00€ TTC)", r);
        Harness.Run("press stats2.oncopy");
        // The screen text carries color tags; the copy strips them but keeps the totals.
        Assert.DoesNotContain("<color", GUIUtility.systemCopyBuffer);
        Assert.Contains("Total global TTC: 148,20€", GUIUtility.systemCopyBuffer);

        r = report(13);
        // Type 13 keeps only the cachet show, Alpha, and only its tickets: 3 x 11 + 5,5 = 38,50.
        // The author rights are 10 % of that, 3,85.
        Assert.StartsWith("1 spectacle(s)", r);
        Assert.Contains("Total global TTC: 38,50€", r);
        Assert.Contains("Total global droits d'auteur : 3,85€", r);

        // Tickets at a 0 % rate count in the totals.
        r = report(1, start: "01/11/2026 00:00:00", end: "30/11/2026 23:59:59", owner: tour.owner);
        // For the 23 November show, 20 / 1,055 = 18,96, plus 14 at 0 %, gives 32,96 HT. Adding the
        // 18 November show's 60 / 1,055 = 56,87 gives the HT total of 89,83.
        Assert.Contains("Totaux HT:32,96€ TTC:34,00€", r);
        Assert.Contains("Total global TTC: 94,00€", r);
        Assert.Contains("Total global HT: 89,83€", r);
    }

    [Fact]
    public void PaymentReportTotalsEachMethodAndWarns()
    {
        string r = report(2);
        // Of the two Chèque culture payments, only the 10 matches the fixed value; the 15 is
        // reported separately.
        Assert.Contains("Chèque culture 1x10,00=10,00€", r);
        Assert.Contains("Des doublons de réservation existent", r);
        Assert.Contains("montant anormal pour ce moyen de paiement\r\nChèque culture 15,00€", r);
        // 52,8 + 10 + 1 + 42,2 + 15 = 121,00, the sum of every payment.
        Assert.Contains("*** Total: 121,00€", r);
    }

    [Fact]
    public void JournalReportKeepsTheEntriesInsideTheDates()
    {
        string r = report(3);
        Assert.Contains("ttc=52,8", r);
        Assert.Contains("raison=Vente", r);
        Assert.DoesNotContain("Hors période", r);
    }

    [Fact]
    public void StaffReportListsEachPersonsShowsAndAmounts()
    {
        string r = report(4);
        Assert.Contains("Bruno Petit" + data.owner + "</color>\n<color=blue>Alpha 03/03/2025 20:00:00</color>\n<color=purple>Cachet 118€</color>", r);
    }

    [Fact]
    public void DailyReportGivesEachDaysTakings()
    {
        string r = report(7, "STATS2", "01/03/2025 00:00:00", "04/03/2025 23:59:59");
        // Places count only tickets that are neither meals nor drinks: three on 1 March. On 2
        // March the places are 1 + 2 + 2 = 5, and the takings are 11 + 42,2 + 42,2 = 95,4.
        Assert.Contains("1 mars 2025 Montant TTC=52,8, Nb places=3", r);
        Assert.Contains("2 mars 2025 Montant TTC=95,4, Nb places=5", r);
        Assert.Contains("Total:  Montant TTC=148,2, Nb places=8", r);

        // A cleared end date walks up to the last reservation's day.
        r = report(7, start: "02/03/2025 00:00:00", end: "");
        Assert.EndsWith("2 mars 2025 Montant TTC=95,4, Nb places=5</color>\n<color=blue>Total:  Montant TTC=95,4, Nb places=5</color>", r);

        // A reservation at midnight counts on its own day only.
        r = report(7, start: "09/11/2026 00:00:00", end: "11/11/2026 23:59:59", owner: tour.owner);
        Assert.Contains("lundi 9 novembre 2026 Montant TTC=0, Nb places=0", r);
        Assert.Contains("mardi 10 novembre 2026 Montant TTC=60, Nb places=3", r);
        // 94 and 5 places are the 10th's 60 and 3 places plus the 11th's 34 and 2 places.
        Assert.Contains("Total:  Montant TTC=94, Nb places=5", r);

        // The screen stays on the last report; a show filter that matches no show leaves nothing
        // to list.
        Harness.Run("set showfilter zzz", "press stats2.refresh");
        Assert.EndsWith("\nAucun résultat!", results());
    }

    [Fact]
    public void HoursReportCountsHoursAndCachets()
    {
        string r = report(8);
        Assert.Contains("Heures totales: 18,00\nTotal cachets: 1,5", r);
        Assert.Contains("7,50 H", r);
    }

    [Fact]
    public void ContractReportWarnsAndWritesTheContract()
    {
        // Set one second earlier so that a contract written in the same second still passes the >=
        // check.
        DateTime start = DateTime.Now.AddSeconds(-1);
        string r = report(9);
        // Chloé has no numss and gets a warning; Bruno has every field filled, so no warning line
        // starts with his name.
        Assert.Contains("Chloé Durand: Numéro sécurité sociale non documenté", r);
        Assert.DoesNotContain("Bruno Petit" + data.owner + ":", r);
        string c = contract(start, "Petit" + data.owner);
        Assert.StartsWith("Contrat d'engagement - artiste dramatique", c);
        Assert.Contains("Information 1 : Compagnie " + data.owner, c);
        // The 1,5 cachets at 118 euros come from Bruno's Alpha row, whose amount is 118.
        Assert.Contains("Cachets : - 1,5 cachets de 118 euros bruts,", c);

        // A new stats2 screen loads its own owner's company; every venue once, and each
        // Monday-to-Sunday week's hours.
        report(9, start: "01/11/2026 00:00:00", end: "30/11/2026 23:59:59", owner: tour.owner);
        // start is not moved, so the earlier contract also stays in range; the owner in the last
        // name tells the two contracts apart.
        c = contract(start, "Garnier" + tour.owner);
        Assert.Contains("Information 1 : Tournée " + tour.owner, c);
        Assert.Contains("Lieux de représentation : Théâtre du Port 4 quai Ouest, 29200 Brest\r\nSalle des Fêtes 12 rue Haute, 29000 Quimper\r\nHalle aux Grains 2 place du Marché, 29600 Morlaix", c);
        // 18 and 22 November fall in the week of 16 to 22 November, and 23 and 27 November in the
        // week of 23 to 29 November; each week totals 24 hours.
        Assert.Contains("Semaine du lundi 16 novembre 2026 au dimanche 22 novembre 2026 : 24 heures\r\nSemaine du lundi 23 novembre 2026 au dimanche 29 novembre 2026 : 24 heures", c);
        // Hugo is only in the team of the 18 November show, so his contract lists the Brest venue.
        Assert.Contains("Lieux de représentation : Théâtre du Port 4 quai Ouest, 29200 Brest", contract(start, "Lemaire" + tour.owner));
    }

    [Fact]
    public void SacemAccountIsLockedToItsSheet()
    {
        report(16, "SACEM", "01/01/2024 00:00:00", "31/12/2099 23:59:59");
        // A SACEM account gets no type choice and no copy button, and the start date field shows
        // 1/1/2025 even though 01/01/2024 was set.
        Assert.False(Player.Find("type").activeSelf);
        Assert.False(Player.Find("copybutton").activeSelf);
        Assert.Equal("1/1/2025 00:00:00", Harness.Get<UnityEngine.UI.InputField>("startdatefilter").text);
        string r = Harness.Get<TMP_InputField>("resultsbasictext").text;
        Assert.Contains("Alpha GS 03/03/2025 20:00:00", r);
        Assert.DoesNotContain("Beta", r);
        Assert.Contains("Jauge:\n100", r);
        // Recette HT 35,00 is Alpha's 38,50 TTC of tickets divided by 1,1, and the four paying
        // tickets are the three Plein and the Réduit. Beta, with status location, is not on the
        // sheet.
        Assert.Contains("Recette HT:\n35,00€\nNombre de payants:\n4\nNombre de gratuits:\n0", r);
    }

    [Fact]
    public void TypeZeroEndsWithNoResultAndBackOpensTheMenu()
    {
        Assert.EndsWith("\nAucun résultat!", report(0));
        Harness.Run("press stats2.onback");
        // Back closes the screen, so it can no longer be found.
        Assert.Throws<ArgumentException>(() => Player.Find("stats2"));
    }

    [Fact]
    public void AFailedRequestEndsTheRunWithItsMessage()
    {
        Harness.SignIn(data.owner, "STATS2");
        Harness.Run("open stats2");
        // Once the screen is open, the cloud is pointed at port 9 on this machine, where the
        // request is expected to fail. The run then ends with the error text as its result.
        Harness.Get<pcloud>("cloud").url = "http://127.0.0.1:9/";
        Harness.Run("choose type 1", "press stats2.refresh");
        Assert.Equal("Erreur à la récupération de la liste de suivi caisse", results());
    }
}
