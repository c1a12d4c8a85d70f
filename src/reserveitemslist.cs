/*
 * Turns a show's prices string into one row per tariff and converts between those rows and a
 * reservation's ticket strings. Tariffs are separated by ';' and their fields by ':'; the name,
 * price, ticket type and sixth-field colour are read. A types string lists one tariff index per
 * ticket. settypes spreads it into row counts, gettypes rebuilds it from the counts, and
 * getprinted carries the old printed flags over.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class reserveitemslist : MonoBehaviour
{
    public bool thiscreation;

    public reserveprops rp;
    public GameObject itemmodel;

    List<reseveitemref> rows = new List<reseveitemref>();
    // the types given to settypes: ondook writes the reservation's new types before it asks for the flags
    string lasttypes = "";

    // one row per tariff of the reservation's show
    public void refresh()
    {
        int i = rp.container.transform.childCount - 1;
        for (; i >= 0; i--)
        {
            GameObject.Destroy(rp.container.transform.GetChild(i).gameObject);
        }
        rows = new List<reseveitemref>();
        int showpos = rp.cloud.getshowposfromid(rp.thereserve.showid);
        // An unknown show or an empty prices string gives no rows.
        if (showpos < 0 || rp.cloud.p_shows[showpos].prices == "") return;

        string[] tarifs = rp.cloud.p_shows[showpos].prices.Split(';');

        for (int p = 0; p < tarifs.Length; p++)
        {
            string[] fields = tarifs[p].Split(':');
            // Short entries, such as the empty one after a trailing ';', give no row but still use
            // up an index, so r.type stays the tariff's position in the prices string.
            if (fields.Length < 4) continue;
            GameObject g = Instantiate(itemmodel, rp.container.transform);
            g.SetActive(true);
            reseveitemref r = g.GetComponentInChildren<reseveitemref>();
            r.name.text = fields[0];
            // Accepts a decimal comma: "15,5" reads as 15.5.
            double.TryParse(fields[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out r.price);
            r.type = p;
            int.TryParse(fields[2], out r.tickettype);
            uint color = 0;
            if (fields.Length > 5) uint.TryParse(fields[5], out color);
            // The low byte is red, the next green, the next blue: 4294967295 gives white, and a
            // missing colour gives black.
            r.background.color = new Color((color & 0xFF) / 255f, ((color >> 8) & 0xFF) / 255f, ((color >> 16) & 0xFF) / 255f);
            r.ifnumber.text = "0";
            rows.Add(r);
        }
    }

    // counts of the rows from the types of a reservation
    public void settypes(string types)
    {
        lasttypes = types;
        string[] ts = types.Split(';');
        for (int p = 0; p < rows.Count; p++)
        {
            int n = 0;
            for (int k = 0; k < ts.Length; k++)
            {
                // "0;2;0" gives counts 2, 0 and 1 to the rows of tariffs 0, 1 and 2.
                if (ts[k] == rows[p].type.ToString()) n++;
            }
            rows[p].ifnumber.text = n.ToString();
        }
    }

    // one tariff index per ticket
    public string gettypes()
    {
        List<string> ts = new List<string>();
        for (int p = 0; p < rows.Count; p++)
        {
            uint n = 0;
            // A count that is not a number counts as 0.
            uint.TryParse(rows[p].ifnumber.text, out n);
            for (uint k = 0; k < n; k++)
            {
                ts.Add(rows[p].type.ToString());
            }
        }
        return string.Join(";", ts);
    }

    // one flag per ticket: the reservation's flag of the n-th ticket of the same tariff, else "0"
    public string getprinted()
    {
        string types = gettypes();
        if (types == "") return "";
        string[] ts = types.Split(';');
        string[] oldtypes = lasttypes.Split(';');
        string[] oldprinted = rp.thereserve.printed.Split(';');
        List<string> prs = new List<string>();
        for (int k = 0; k < ts.Length; k++)
        {
            int rank = 0;
            for (int j = 0; j < k; j++)
            {
                if (ts[j] == ts[k]) rank++;
            }
            string pr = "0";
            for (int j = 0; j < oldtypes.Length; j++)
            {
                // rank-- matches only the rank-th old ticket of this tariff. With old types
                // "0;2;0", printed "5;7;0" and new types "0;0;1;2", the flags are 5, 0 (second old
                // type 0), 0 (no old type 1) and 7.
                if (oldtypes[j] == ts[k] && rank-- == 0)
                {
                    if (j < oldprinted.Length) pr = oldprinted[j];
                    break;
                }
            }
            prs.Add(pr);
        }
        return string.Join(";", prs);
    }
}
