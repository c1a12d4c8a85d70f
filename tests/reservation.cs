/*
 * Tests the reservation dialog against a real server. Each test seeds a show and one reservation
 * under its own owner, opens the dialog and drives it through s.exec. They cover the tariff rows
 * and total, OK with its printed flags, cancel, and moving to another show. They also cover
 * prepaid e-tickets: scanning codes, refusals, and validation, which appends tariffs to the show
 * and counts the tickets into rows.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

public class reservation
{
    /// <summary>
    /// The largest uint, so reserveitemslist paints these tariffs white.
    /// </summary>
    const string W = "4294967295";

    // a show of owner n tomorrow (normal price 20) with its tariffs and one reservation on it: the reservation's id
    static int reserve(int n, string prices, string types, string printed, out int showid)
    {
        db.owner(n);
        showid = db.insert($"INSERT INTO shows(owner,dt,showname,prices,tva,normalshowprice) VALUES({n},NOW() + INTERVAL 1 DAY,'Les Fourberies','{prices}','5.5;20',20)");
        return db.insert($"INSERT INTO reserves(owner,showid,firstname,lastname,email,types,printed) VALUES({n},{showid},'Jean','Dupont','jean@mail.example','{types}','{printed}')");
    }

    // the user opens the reservation in the dialog
    static scene open(int n, int id)
    {
        scene s = scene.open("reservation", 1, n);
        s.exec($"open({id})");
        return s;
    }

    // e-tickets sn, sn+1, … with these statuses (places separated by ';')
    static void etickets(int sn, params string[] status)
    {
        db.sql($"DELETE FROM eticketsnew WHERE id BETWEEN {sn} AND {sn + 9}");
        for (int i = 0; i < status.Length; i++)
            db.sql($"INSERT INTO eticketsnew(id,nplace,status) VALUES({sn + i},{status[i].Split(';').Length},'{status[i]}')");
    }

    // what the e-ticket prints: prefix, type, date, time, formule, price, serial, rank
    static string code(string formule, int price, int sn, int rank)
    {
        // The fields have fixed widths: a 14-digit timestamp, the formule padded to 16, then a
        // 4-digit price, an 8-digit serial and a 3-digit rank. code("PLACE", 20, 6000021, 1) ends
        // in 0020, 06000021, 001.
        return "!..E20261201103000" + formule.PadRight(16) + price.ToString("0000") + sn.ToString("00000000") + rank.ToString("000") + "..";
    }

    // the user opens the e-tickets panel and scans these codes
    static void scan(scene s, params string[] codes)
    {
        s.exec("RP.onscanetickets()");
        foreach (string c in codes)
            s.exec($"RP.scanetickets.coderead({c})");
    }

    /// <summary>
    /// Status 1 with a timestamp, which these tests treat as a paid place.
    /// </summary>
    const string P = "1:2026-12-01 10:00:00";

    [Fact]
    public void opens_with_fields_rows_and_total()
    {
        scene s = open(600, reserve(600, $"Plein:20:0:0:0:{W};Réduit:15:0:0:0:4278255360;Repas:12:1:1:0:{W}", "0;2;0", "1;1;1", out _));
        reseveitemref[] rows = ((reservationhost)s.main).rows;
        Assert.Equal("Jean Dupont jean@mail.example", string.Join(" ", new[] { "RP.firstname.text", "RP.lastname.text", "RP.email.text" }.Select(s.exec)));
        // Types "0;2;0" give counts 2, 0 and 1; tariff 1's colour field makes it green.
        Assert.Equal("Plein 20 0 0 2|Réduit 15 1 0 0|Repas 12 2 1 1", string.Join("|", rows.Select(r => $"{r.name.text} {r.price} {r.type} {r.tickettype} {r.ifnumber.text}")));
        Assert.Equal(new Color(0, 1, 0), rows[1].background.color);
        // Two tickets at 20 and one at 12 make 52.
        Assert.Equal("Contenu: 52€ (3 éléments)", s.exec("RP.totalinfos.text"));
        s.exec("rows[1].oninc()");
        s.exec("rows[0].ondec()");
        // One 20 traded for one 15 gives 20 + 15 + 12 = 47.
        Assert.Equal("Contenu: 47€ (3 éléments)", s.exec("RP.totalinfos.text"));
    }

    [Fact]
    public void four_field_tariffs_and_count_typed_past_the_maximum()
    {
        scene s = open(580, reserve(580, $"Plein:20:0:0;Réduit:15:0:0:0:{W};", "0;1", "1;1", out _));
        // The four-field tariff gets a row, and the trailing ';' adds none.
        Assert.Equal("Plein 1|Réduit 1", string.Join("|", ((reservationhost)s.main).rows.Select(r => $"{r.name.text} {r.ifnumber.text}")));
        s.exec("rows[1].ifnumber.text = 150");
        s.exec("rows[1].onnumberchange()");
        // 150 is held to 99, and 99 × 15 = 1485.
        Assert.Equal("99 1485€", s.exec("rows[1].ifnumber.text") + " " + s.exec("rows[1].total.text"));
    }

    [Fact]
    public void ok_keeps_printed_flags_cancel_and_move()
    {
        int id = reserve(601, $"Plein:20:0:0:0:{W};Réduit:15:0:0:0:{W};Repas:12:1:1:0:{W}", "0;2;0", "5;7;0", out _);
        int b = db.insert($"INSERT INTO shows(owner,dt,showname,prices,tva) VALUES(601,NOW() + INTERVAL 2 DAY,'Tartuffe','Plein:22:0:0:0:{W};Enfant:12:0:0:0:{W}','5.5')");
        scene s = open(601, id);
        s.exec("rows[1].oninc()");
        s.exec("RP.onok()");
        // OK writes types "0;0;1;2", and getprinted carries flags 5 and 7 to the tickets of their
        // tariffs, giving "5;0;0;7"; the dialog closes.
        Assert.Equal("OnOk 0;0;1;2 5;0;0;7 False", string.Join(" ", new[] { "result", "RP.thereserve.types", "RP.thereserve.printed", "RP.gameObject.activeSelf" }.Select(s.exec)));
        s.exec($"open({id})");
        s.exec("RP.oncancel()");
        Assert.Equal("OnCancel", s.exec("result"));
        s.exec($"open({id})");
        // Option 0 is the prompt, so value 2 picks the second listed show.
        Assert.Matches("^Déplacer cette réservation vers un autre spectacle\\.\\.\\. \\| .* Les Fourberies \\| .* Tartuffe$", s.exec("RP.showdd.options"));
        s.exec("RP.showdd.value = 2");
        s.exec("RP.moveres()");
        // The moved reservation holds two tickets at 22, which make 44.
        Assert.Equal($"{b} 0;0 Contenu: 44€ (2 éléments)", string.Join(" ", new[] { "RP.thereserve.showid", "RP.ril.gettypes()", "RP.totalinfos.text" }.Select(s.exec)));
    }

    [Fact]
    public void scans_prepaid_etickets_into_the_list()
    {
        scene s = open(602, reserve(602, $"Plein:20:0:0:0:{W}", "0", "1", out int showid));
        // Serial 6000020 has two paid places; 6000021 has one place with status 0.
        etickets(6000020, P + ";" + P, "0:2026-12-01 10:00:00");
        scan(s, code("REPAS", 25, 6000020, 2), code("PLACE", 20, 6000021, 1));
        // The unpaid place is listed in red, and the count is 2.
        Assert.Equal("(2 etickets)\n6000020*2(25€ E REPAS)   \n<color=red>Non payé:6000021*1(20€ E PLACE)   </color>", s.exec("RP.scanetickets.lastscanokdetail.text"));
        // The OK button stays hidden while e-tickets are listed.
        Assert.Equal($"True {showid} False", string.Join(" ", new[] { "RP.scanetickets.validatebutton.activeSelf", "RP.scanetickets.currentshowid", "RP.okbutton.activeSelf" }.Select(s.exec)));
        s.exec("RP.scanetickets.useexternalscanner.isOn = true");
        // A line that ends in a newline in the external scanner field is read as a scan.
        s.exec($"RP.scanetickets.fromextrenalscranncer.text += {code("PLACE", 20, 6000020, 1)}\\n");
        Assert.StartsWith("(3 etickets)", s.exec("RP.scanetickets.lastscanokdetail.text"));
    }

    [Fact]
    public void validate_adds_tariffs_increments_rows_then_clean_and_mark_used()
    {
        scene s = open(603, reserve(603, $"Plein:20:0:0:0:{W};Repas:12:1:1:0:{W}", "0", "1", out int showid));
        etickets(6000030, P + ";" + P);
        scan(s, code("PLACE", 24, 6000030, 2));
        s.exec("RP.scanetickets.onvalidate()");
        s.exec("wait 300");
        // Validating appends one tariff, Place30, to the show's prices, and the reservation gains
        // one ticket of it: 20 + 30 = 50.
        Assert.Equal($"Plein:20:0:0:0:{W};Repas:12:1:1:0:{W};Place30:30:0:0:1:{W}", db.sql($"SELECT prices FROM shows WHERE id={showid}").Split('"')[3]);
        Assert.Equal("0;2 Contenu: 50€ (2 éléments) False", string.Join(" ", new[] { "RP.ril.gettypes()", "RP.totalinfos.text", "RP.scanetickets.gameObject.activeSelf" }.Select(s.exec)));
        scanetickets se = ((reservationhost)s.main).RP.scanetickets;
        // Marking a place as used sets its status to 9 with the current time.
        Assert.Equal(0, se.marketicketasused(se.etickets[0]));
        Assert.Matches("^\\[\\{\"status\":\"1:2026-12-01 10:00:00;9:\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d\"\\}\\]$", db.sql("SELECT status FROM eticketsnew WHERE id=6000030"));
        s.exec("RP.scanetickets.onclean()");
        // Clearing the list brings the OK button back.
        Assert.Equal("(0 etickets) True", string.Join(" ", new[] { "RP.scanetickets.lastscanokdetail.text", "RP.okbutton.activeSelf" }.Select(s.exec)));
    }

    [Fact]
    public void eticket_refusals()
    {
        scene s = open(604, reserve(604, $"Plein:20:0:0:0:{W}", "0", "1", out _));
        etickets(6000040, P, "9:2026-11-30 21:00:00", "17:2026-11-30 21:00:00");
        string refused(string c)
        {
            scan(s, c);
            return s.exec("RP.scanetickets.dlg.message.text");
        }
        // Status 9 is refused as already used, with its time; status 17 is refused as cancelled.
        Assert.Equal("eTicket prépayé : erreur ticket déjà utilisé : 2026-11-30 21:00:00", refused(code("PLACE", 20, 6000041, 1)));
        Assert.Equal("eTicket prépayé : erreur ticket marqué comme annulé", refused(code("PLACE", 20, 6000042, 1)));
        // A serial with no row, or a rank beyond its places, is not recognised.
        Assert.Equal("eTicket prépayé : code non reconnu #3", refused(code("PLACE", 20, 6000049, 1)));
        Assert.Equal("Ce n'est pas un eticket prépayé", refused("BT2ABCDEF"));
        scan(s, code("PLACE", 20, 6000040, 1));
        Assert.Equal("eTicket prépayé : code non reconnu #3", refused(code("PLACE", 20, 6000040, 2)));
        Assert.Equal("eTicket prépayé : déjà dans la liste", refused(code("PLACE", 20, 6000040, 1)));
        Assert.Equal(1, ((reservationhost)s.main).RP.scanetickets.etickets.Count);
        // a server that never answers: the scan gives up
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        // Points the scan at a listener that accepts connections but never answers; the scan must
        // give up within 30 seconds with the not-recognised message.
        typeof(scanetickets).GetField("endpoint", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(((reservationhost)s.main).RP.scanetickets, "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
        Stopwatch t = Stopwatch.StartNew();
        Assert.Equal("eTicket prépayé : code non reconnu #3", refused(code("PLACE", 20, 6000040, 2)));
        Assert.InRange(t.Elapsed.TotalSeconds, 0, 30);
        silent.Stop();
    }

    [Fact]
    public void formule_prices_and_vat_index_of_new_tariffs()
    {
        scene s = open(605, reserve(605, $"Plein:20:0:0:0:{W};Repas:12:1:1:0:{W};Boisson:5:2:1:0:{W}", "", "", out int showid));
        etickets(6000050, P + ";" + P + ";" + P + ";" + P);
        scan(s, code("REPAS", 25, 6000050, 1), code("PELOUSE", 30, 6000050, 2), code("PARA", 31, 6000050, 3), code("PLACE", 20, 6000050, 4));
        s.exec("RP.scanetickets.onvalidate()");
        s.exec("wait 300");
        // Four scans append six tariffs after the three existing ones; the test fixes their names,
        // prices and VAT indexes.
        Assert.Equal($"Plein:20:0:0:0:{W};Repas:12:1:1:0:{W};Boisson:5:2:1:0:{W};Place17:17:0:0:1:{W};Repas14:14:1:1:0:{W};BoissonPEL:5:2:1:0:{W};Repas15:15:1:1:0:{W};BoissonPAR:5:2:1:0:{W};Place26:26:0:0:1:{W}", db.sql($"SELECT prices FROM shows WHERE id={showid}").Split('"')[3]);
        // Nine tickets: 2×5 + 3×17 + 2×14 + 15 + 26 = 130.
        Assert.Equal("2;2;3;3;3;4;4;6;8 Contenu: 130€ (9 éléments)", string.Join(" ", new[] { "RP.ril.gettypes()", "RP.totalinfos.text" }.Select(s.exec)));
    }

    [Fact]
    public void cancel_undoes_the_scanned_rows()
    {
        scene s = open(606, reserve(606, $"Plein:20:0:0:0:{W};Place17:17:0:0:1:{W};Repas14:14:1:1:0:{W};BoissonPEL:5:2:1:0:{W}", "0;1", "1;1", out _));
        etickets(6000060, P);
        scan(s, code("PELOUSE", 30, 6000060, 1));
        s.exec("RP.scanetickets.onvalidate()");
        s.exec("wait 300");
        // The scan adds tickets of tariffs 1, 2 and 3, which are already in the prices.
        Assert.Equal("0;1;1;2;3", s.exec("RP.ril.gettypes()"));
        s.exec("RP.oncancel()");
        // Cancel restores "0;1", empties the e-ticket list and reports OnCancel.
        Assert.Equal("0;1 0 OnCancel", string.Join(" ", new[] { "RP.ril.gettypes()", "RP.scanetickets.etickets.Count", "result" }.Select(s.exec)));
    }
}
