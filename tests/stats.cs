/*
 * Drives the stats scene through its text commands against seeded rows and checks the report text
 * for each value of the type selector. Each test seeds its own owner id with data, so one test's
 * rows stay apart from another's. report then sets the two date filters and the type, calls
 * refresh(), waits and reads results.text. The expected strings fix the arithmetic, rounding and
 * layout of every report, so a change to which tickets count or how totals are formatted shows up
 * here.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class stats
{
    // two shows of March 2026: places, repas and boissons at 5.5% and 20%, a refunded and an unprinted ticket, two payment methods, staff
    static void data(int o)
    {
        db.owner(o);
        int room = db.insert($"INSERT INTO rooms(owner,shortname,name,capacity) VALUES ({o},'GS','Grande salle',80)");
        int u1 = db.insert($"INSERT INTO users(owner,firstname,lastname,titre) VALUES ({o},'Alice','Martin','Mme')");
        int u2 = db.insert($"INSERT INTO users(owner,firstname,lastname) VALUES ({o},'Bruno','Lefort')");
        // The tariff list is semicolon separated and reserves.types refers to it by position: for
        // this show 0 is Plein, 1 Réduit, 2 Repas and 3 Boisson. The tests expect Plein at the
        // first rate of '5.5;20' and the meal and drink at the second.
        int a = db.insert($"INSERT INTO shows(owner,dt,showname,room,prices,tva,peoples,status,internalid,dauteur,frais,astpcnv) VALUES ({o},'2026-03-12 20:30:00','Phèdre',{room},"
            + $"'Plein:21.1:0:0:0:0;Réduit:10.55:0:0:0:0;Repas:12:1:1:0:0;Boisson:6:2:1:0:0','5.5;20','{u1}:2:118:Comédien:0;{u2}:6:100:Régisseur:0','cachet','OBJ-A',10,50,3.5)");
        int b = db.insert($"INSERT INTO shows(owner,dt,showname,room,prices,tva,peoples,internalid) VALUES ({o},'2026-03-13 20:30:00','Andromaque',{room},"
            + $"'Plein:21.1:0:0:0:0;Boisson:6:2:1:0:0','5.5;20','{u1}:7:118:Comédien:0','OBJ-B')");
        int pm1 = db.insert($"INSERT INTO pms(owner,title) VALUES ({o},'Espèces')");
        int pm2 = db.insert($"INSERT INTO pms(owner,title) VALUES ({o},'Carte bancaire')");
        // Phèdre gets 2 Plein + Repas paid 54.2 cash, Réduit + Boisson paid 16.55 by card with the
        // Réduit refunded, and one unprinted Plein. Andromaque gets 2 Plein + Boisson paid 30 cash
        // and 18.2 by card. Each tpayd entry starts with the amount and the pms id.
        db.sql($"INSERT INTO reserves(owner,showid,date,types,printed,refunded,origin,tpayd) VALUES ({o},{a},'2026-03-10 10:00:00','0;0;2','1;1;1','','guichet','54.2${pm1}$1$0'),"
            + $"({o},{a},'2026-03-10 11:00:00','1;3','1;1','1;0','web','16.55${pm2}$1$0'),({o},{a},'2026-03-10 12:00:00','0','0','','guichet',''),"
            + $"({o},{b},'2026-03-11 09:00:00','0;0;1','1;1;1','','web','30${pm1}$1$0;18.2${pm2}$1$0')");
    }

    /// <summary>
    /// from and to are dd/MM/yyyy days. The start gets 00:00:00 and the end 23:59:59, so both days
    /// are included in full. Passing a scene that is already open lets a test run several reports
    /// on the same scene.
    /// </summary>
    static string report(int o, int type, string from = "12/03/2026", string to = "13/03/2026", scene s = null)
    {
        s ??= scene.open("stats", 1, o);
        s.exec("startdatefilter.text = " + from + " 00:00:00");
        s.exec("enddatefilter.text = " + to + " 23:59:59");
        s.exec("type.value = " + type);
        s.exec("refresh()");
        // A fixed 1500 wait lets the refresh finish before results.text is read.
        s.exec("wait 1500");
        return s.exec("results.text");
    }

    [Fact]
    public void tickets_per_show_leave_out_refunded_and_unprinted_and_split_vat()
    {
        data(500);
        string r = report(500, 1);
        // Phèdre counts 2 Plein, 1 Repas and the Boisson of the second reservation. The refunded
        // Réduit and the unprinted third ticket drop out.
        Assert.Contains("2 Ticket(s) Plein 21.1€ Tva 5.5%\n1 Ticket(s) Repas 12€ Tva 20%\n1 Ticket(s) Boisson 6€ Tva 20%", r);
        Assert.DoesNotContain("Réduit", r);
        // The refund note must appear exactly once in the whole report.
        Assert.Single(r.Split("Remarque : des remboursements existent").Skip(1));
        Assert.Contains("2 Places 42.20€ Moyenne prix:21.10€\n1 Repas 12.00€ Moyenne prix:12.00€\n1 Boissons 6.00€", r);
        // 42.20 TTC at 5.5% gives HT 42.20/1.055 = 40.00 and TVA 2.20. 12 + 6 = 18 TTC at 20%
        // gives HT 15.00 and TVA 3.00.
        Assert.Contains("Tva à 5.50% HT:40.00 TVA:2.20€ TTC:42.20€\nTva à 20.00% HT:15.00 TVA:3.00€ TTC:18.00€", r);
        Assert.Contains("Totaux HT:45.00€ TTC:48.20€ TVA:3.20€", r);
        // 108.40 covers both shows: Phèdre's 42.20 + 12 + 6 = 60.20, plus Andromaque's 2 × 21.1 +
        // 6 = 48.20.
        Assert.Contains("Total global TTC: 108.40€", r);
        Assert.Contains("Total global tva à 20.00% 4.00€", r);
    }

    [Fact]
    public void payments_per_method()
    {
        data(501);
        string r = report(501, 2);
        // The first block is Phèdre's totals per method, 54.20 + 16.55 = 70.75. The second adds
        // Andromaque's 30 and 18.20, giving 84.20 and 34.75, 118.95 in all. The mixed \r\n and
        // \n\r separators are matched exactly.
        Assert.Contains("Espèces 54.20€\r\nCarte bancaire 16.55€\n\r*** Total: 70.75€", r);
        Assert.Contains("Espèces 84.20€\r\nCarte bancaire 34.75€\n\r*** Total: 118.95€", r);
    }

    [Fact]
    public void journal_between_dates()
    {
        data(502);
        // Two journal rows sit on either side of the 10 to 11 March filter, and only the first
        // must be listed.
        db.sql("INSERT INTO journaux(owner,timestamp,ht,ttva,tva,ttc,mp,spectacle,reason) VALUES (502,'2026-03-10 10:00:00',40,5.5,2.2,42.2,'Espèces','Phèdre','vente'),(502,'2026-03-12 10:00:00',5,20,1,6,'Espèces','Phèdre','vente')");
        string r = report(502, 3, "10/03/2026", "11/03/2026");
        Assert.Contains("date&heure=10/03/2026 10:00:00 ht=40 %tva=5.5 tva=2.2 ttc=42.2 paiement=Espèces spectacle=Phèdre raison=vente", r);
        Assert.DoesNotContain("12/03/2026", r);
    }

    [Fact]
    public void staff_per_show()
    {
        data(503);
        string r = report(503, 4);
        Assert.Contains("1 Alice Martin</color>\n<color=blue>Phèdre 12/03/2026 20:30:00</color>\n<color=purple>Cachet 118€", r);
        Assert.Contains("2 Bruno Lefort</color>\n<color=blue>Phèdre 12/03/2026 20:30:00</color>\n<color=purple>Cachet 100€", r);
    }

    [Fact]
    public void share_50_after_droits_dauteur_and_astpcnv()
    {
        data(504);
        string r = report(504, 5);
        Assert.DoesNotContain("Repas", r);
        // Worked on Phèdre's places only: ASTP/CNV at 3.5% of HT 40.00 is 1.40, droits d'auteur at
        // 10% of TTC 42.20 is 4.22, and 40.00 − 5.62 leaves 34.38.
        Assert.Contains("Astp Cnv 3.5% calculé sur total HT: 1.40€\nDroits d'auteur 10% calculé sur total TTC: 4.22€\nTotaux HT-(droits d'auteurs+astpcnv): 34.38€", r);
        // Half of 34.38 is 17.19, plus Phèdre's frais of 50. Andromaque sets no droits, frais or
        // astpcnv, so its half is 40.00/2 = 20.00, and 67.19 + 20.00 = 87.19.
        Assert.Contains("Pour info, si partage (50%): 17.19€ +50.00€ (frais) = 67.19€", r);
        Assert.Contains("Pour info, si partage (50%): 20.00€", r);
        Assert.Contains("Total global à facturer HT: 87.19€", r);
        Assert.DoesNotContain("Nombre total de places", r);
        // Type 6 repeats that total and adds the place count and half of the ASTP/CNV, 1.40/2 =
        // 0.70.
        r = report(504, 6);
        Assert.Contains("Total global à facturer HT: 87.19€", r);
        Assert.Contains("Nombre total de places: 4", r);
        Assert.Contains("Total global ASTP/CNV /2 : 0.70€", r);
    }

    [Fact]
    public void sales_per_day()
    {
        data(505);
        string r = report(505, 7, "10/03/2026", "11/03/2026");
        // Sales are grouped by reservation day. 10 March is 54.2 plus the kept Boisson's 6 = 60.2,
        // with 2 places. 11 March is Andromaque's 48.2.
        Assert.Contains(" Montant TTC=60.2, Nb places=2", r);
        Assert.Contains(" Montant TTC=48.2, Nb places=2", r);
        Assert.Contains("Total:  Montant TTC=108.4, Nb places=4", r);
    }

    [Fact]
    public void sales_per_day_without_dates_from_first_to_last_sale()
    {
        data(560);
        scene s = scene.open("stats", 1, 560);
        // With empty date filters the report must span from the first to the last sale and end on
        // the same total as the dated run.
        foreach (string a in new[] { "startdatefilter.text = ", "enddatefilter.text = ", "type.value = 7", "refresh()", "wait 1500" })
            s.exec(a);
        Assert.EndsWith("Nb places=2</color>\n<color=blue>Total:  Montant TTC=108.4, Nb places=4</color>", s.exec("results.text"));
    }

    [Fact]
    public void staff_hours_and_cachets()
    {
        data(506);
        string r = report(506, 8);
        // The columns are padded to fixed widths, so any change to the padding breaks these
        // assertions.
        Assert.Contains("OBJ-A                Grande salle         12/03/2026 20:30:00            6.00 H", r);
        Assert.Contains("OBJ-B                Grande salle         13/03/2026 20:30:00            3.00 H \nHeures totales: 9.00\nTotal cachets: 0.5", r);
        Assert.Contains("4.00 H \nHeures totales: 4.00", r);
    }

    [Fact]
    public void contract_files_handed_to_pdf()
    {
        data(507);
        // Andromaque on the Sunday ends the week of Phèdre, in another room
        int room = db.insert("INSERT INTO rooms(owner,shortname,name,postaladdress,capacity) VALUES (507,'PS','Petite salle','2 rue Haute',40)");
        db.sql($"UPDATE shows SET dt='2026-03-15 20:30:00',room={room} WHERE owner=507 AND showname='Andromaque'");
        // pdf.log is read from beside the test binaries; deleting it first makes the line count
        // start from zero for this run.
        string log = Path.Combine(AppContext.BaseDirectory, "pdf.log");
        File.Delete(log);
        scene s = scene.open("stats", 1, 507);
        string r = report(507, 9, to: "15/03/2026", s: s);
        Assert.Contains("Alice Martin: Nationalité non documentée", r);
        // a line for each contract: the user's JSON, the template, the contract's JSON
        Engine.RunUntil(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 5000);
        string[][] started = File.ReadAllLines(log).Select(l => l.Split(' ')).ToArray();
        // Lines are matched to people by the content of the user JSON, so the test does not depend
        // on the order of the lines.
        string[] alice = started.Single(a => File.ReadAllText(a[0]).Contains("\"Alice\""));
        string user = File.ReadAllText(alice[0]), contract = File.ReadAllText(alice[2]);
        // The template follows the role in peoples: Comédien gives contratcomedien and Régisseur
        // gives contratregisseur.
        Assert.EndsWith("contratcomedien.txt", alice[1]);
        string[] bruno = started.Single(a => File.ReadAllText(a[0]).Contains("\"Bruno\""));
        Assert.EndsWith("contratregisseur.txt", bruno[1]);
        Assert.Contains("\"LISTELIEUXREPRESENTATION\":\"Grande salle \"", File.ReadAllText(bruno[2]));
        Assert.Contains("\"titre\":\"Mme\"", user);
        Assert.Contains("\"type\":0,", contract);
        Assert.Contains("\"LISTECACHETETMONTANT\":\"- 0.5 cachets de 118 euros bruts,\"", contract);
        Assert.Contains("\"TOTALHEURESPARMOIS\":\"9 heures par mois\"", contract);
        Assert.Contains(" : 9 heures\"", contract);
        // Alice is in both shows, so both rooms are listed, the Petite salle followed by its
        // postal address.
        Assert.Contains("\"LISTELIEUXREPRESENTATION\":\"Grande salle \\r\\nPetite salle 2 rue Haute\"", contract);
        // Only the user and contract JSON files are deleted; the template files stay.
        foreach (string f in started.SelectMany(a => new[] { a[0], a[2] }))
            File.Delete(f);
        // The same scene must then still run a type 1 report, whose text ends with Fait!.
        Assert.EndsWith("Fait!", report(507, 1, s: s));
    }

    [Fact]
    public void totals_only()
    {
        data(508);
        string r = report(508, 10);
        // Type 10 counts places only: 2 × 42.20 = 84.40, without meals or drinks.
        Assert.Contains("Total global TTC: 84.40€", r);
        Assert.Contains("Total global droits d'auteur : 4.22€", r);
        Assert.DoesNotContain("Total global HT", r);
        r = report(508, 11);
        Assert.Contains("Nombre total de places/2: 2", r);
        // Type 11 halves the figures: 4 places / 2 = 2, and HT 80.00 / 2 = 40.00.
        Assert.Contains("Total global HT /2: 40.00€", r);
        Assert.Contains("Total global ASTP/CNV /2 : 0.70€", r);
        Assert.DoesNotContain("TTC", r);
        r = report(508, 12);
        Assert.DoesNotContain("Phèdre", r);
        Assert.Contains("Total global HT: 80.00€", r);
        r = report(508, 13);
        Assert.StartsWith("1 spectacle(s)", r);
        Assert.Contains("Total global droits d'auteur : 4.22€", r);
        r = report(508, 14);
        Assert.StartsWith("1 spectacle(s)", r);
        Assert.Contains("Total global TTC: 42.20€", r);
        Assert.DoesNotContain("droits d'auteur", r);
    }
}
