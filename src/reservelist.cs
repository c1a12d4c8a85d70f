/*
 * Turns the shows, rooms and tariffs that pcloud holds into strings and totals. getcapacity
 * repeats the capacity of the show's room for each category. toplacestr counts tickets, each given
 * as a tariff index, by category and by tariff, and sums their prices with and without tax. Both
 * return an empty string when the show id is not found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class reservelist : MonoBehaviour
{
    /// <summary>
    /// A tariff's category is an index into this array; index 0 is the one that onlyplace keeps.
    /// </summary>
    static string[] categories = { "Places", "Repas", "Boissons" };

    // "Places:c;Repas:c;Boissons:c", c = capacité de la salle du spectacle
    public static string getcapacity(pcloud cloud, int showid)
    {
        int showpos = cloud.getshowposfromid(showid);
        if (showpos < 0)
            return "";
        int capacity = 0;
        int roompos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
        // When the room is not found, capacity stays 0, which gives "Places:0;Repas:0;Boissons:0".
        if (roompos >= 0)
            capacity = cloud.p_rooms[roompos].capacity;
        string res = "";
        for (int i = 0; i < categories.Length; i++)
        {
            if (res.Length > 0)
                res += ";";
            res += categories[i] + ":" + capacity.ToString();
        }
        return res;
    }

    // nombres, montants HT et TTC par catégorie, nombres par tarif des tickets retenus; "n tarif, n tarif"
    public static string toplacestr(pcloud cloud, int showid, string types, ref List<uint> nbs, ref List<double> amountsht, ref List<double> amountsttc, ref List<uint> nbpertarif, string printed, string refunded, bool norefunded, bool onlyprinted, bool onlyrefunded, bool onlyplace)
    {
        // The lists are replaced, not appended to, and the category lists hold three zeros even
        // when the show is missing.
        nbs = new List<uint>();
        amountsht = new List<double>();
        amountsttc = new List<double>();
        nbpertarif = new List<uint>();
        for (int i = 0; i < categories.Length; i++)
        {
            nbs.Add(0);
            amountsht.Add(0);
            amountsttc.Add(0);
        }
        int showpos = cloud.getshowposfromid(showid);
        if (showpos < 0)
            return "";
        // Each tariff reads "name:price:category:vat index", for example "Plein:12,5:0:1"; a
        // tariff with fewer than four fields is skipped.
        string[] tarifs = cloud.p_shows[showpos].prices.Split(';');
        string[] tvas = cloud.p_shows[showpos].tva.Split(';');
        for (int i = 0; i < tarifs.Length; i++)
            nbpertarif.Add(0);
        // types holds one tariff index per ticket, and printed and refunded hold flags at the same
        // positions. A missing flag counts as printed and not refunded.
        string[] ttypes = types.Split(';');
        string[] tprinted = printed.Split(';');
        string[] trefunded = refunded.Split(';');
        for (int j = 0; j < ttypes.Length; j++)
        {
            int type;
            if (!int.TryParse(ttypes[j], out type) || type < 0 || type >= tarifs.Length)
                continue;
            string[] fields = tarifs[type].Split(':');
            if (fields.Length < 4)
                continue;
            int category;
            if (!int.TryParse(fields[2], out category) || category < 0 || category >= categories.Length)
                continue;
            bool isrefunded = trefunded.Length > j && trefunded[j] == "1";
            // onlyrefunded takes precedence over norefunded.
            if (onlyrefunded)
            {
                if (!isrefunded)
                    continue;
            }
            else if (norefunded && isrefunded)
                continue;
            if (onlyprinted && tprinted.Length > j && tprinted[j] == "0")
                continue;
            if (onlyplace && category != 0)
                continue;
            double price = 0;
            // A decimal comma is accepted, so "12,5" gives 12.5. A price that fails to parse
            // counts as 0, but the ticket is still counted.
            double.TryParse(fields[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out price);
            double tva = 0;
            int tvaid;
            if (int.TryParse(fields[3], out tvaid) && tvaid >= 0 && tvaid < tvas.Length)
                double.TryParse(tvas[tvaid].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out tva);
            nbs[category]++;
            amountsttc[category] += price;
            // The net amount comes from the gross amount: 12 at 20% gives 12 / 1.2 = 10.
            amountsht[category] += price / (1.0 + tva / 100.0);
            nbpertarif[type]++;
        }
        // Lists the tariffs in order, leaving out those with no ticket, for example "2 Plein, 1
        // Réduit".
        string res = "";
        for (int i = 0; i < nbpertarif.Count; i++)
        {
            if (nbpertarif[i] == 0)
                continue;
            if (res.Length > 0)
                res += ", ";
            res += nbpertarif[i].ToString() + " " + tarifs[i].Split(':')[0];
        }
        return res;
    }
}
