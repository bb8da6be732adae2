using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Reservation helpers the reports call. A show's prices are entries "label:price:category:vatindex"
/// joined by ';', its room's capacity entries "name:capacity" joined by ';' (category 0 the
/// seats), and a reservation's types one price index per ticket, with one 0/1 flag per ticket in
/// refunded.
/// </summary>
public class reservelist : MonoBehaviour
{
    /// <summary>
    /// The capacity of the show's room, "" when the show or its room is unknown.
    /// </summary>
    public static string getcapacity(pcloud cloud, int showid)
    {
        int showpos = cloud.getshowposfromid(showid);
        if (showpos < 0)
            return "";
        int roompos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
        if (roompos < 0)
            return "";
        return cloud.p_rooms[roompos].capacity;
    }

    /// <summary>
    /// Adds the selected tickets of a reservation to places and amounts2 (count and TTC amount per
    /// capacity category) and to counts and amounts (count and amount per price index), and
    /// returns their labels, with their prices when withprices is set, "" when none is selected.
    /// notrefunded selects the tickets not refunded, onlyrefunded the refunded ones, onlyplace the
    /// seats (category 0) only.
    /// </summary>
    public static string toplacestr(pcloud cloud, int showid, string types, ref List<uint> places, ref List<double> amounts, ref List<double> amounts2, ref List<uint> counts, string printed, string refunded, bool withprices, bool notrefunded, bool onlyrefunded, bool onlyplace)
    {
        int showpos = cloud.getshowposfromid(showid);
        if (showpos < 0 || types.Length == 0)
            return "";
        string[] prices = cloud.p_shows[showpos].prices.Split(';');
        string capacity = getcapacity(cloud, showid);
        int ncat = capacity.Length == 0 ? 0 : capacity.Split(';').Length;
        while (places.Count < ncat)
        {
            places.Add(0);
            amounts2.Add(0);
        }
        while (counts.Count < prices.Length)
        {
            counts.Add(0);
            amounts.Add(0);
        }

        string res = "";
        string[] tickets = types.Split(';');
        string[] rf = refunded.Split(';');
        for (int i = 0; i < tickets.Length; i++)
        {
            bool isrefunded = i < rf.Length && rf[i] == "1";
            if ((notrefunded && isrefunded) || (onlyrefunded && !isrefunded))
                continue;
            int p;
            if (!int.TryParse(tickets[i], out p) || p < 0 || p >= prices.Length)
                continue;
            string[] price = prices[p].Split(':');
            if (price.Length < 4)
                continue;
            double ttc;
            int category;
            double.TryParse(price[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out ttc);
            int.TryParse(price[2], out category);
            if (onlyplace && category != 0)
                continue;
            if (category >= 0 && category < ncat)
            {
                places[category]++;
                amounts2[category] += ttc;
            }
            counts[p]++;
            amounts[p] += ttc;
            if (res.Length > 0)
                res += ", ";
            res += price[0] + (withprices ? " " + ttc.ToString("0.00", CultureInfo.InvariantCulture) + "€" : "");
        }
        return res;
    }
}
