/*
 * Runs the tools scene's integrity checks against seeded rows and reads their text results. check
 * picks a check with the type selector and starts it with doit(). Once the start button is active
 * again, it returns the results text. As the tests use them, type 0 checks the journal hash chain,
 * 1 duplicate reservations, 2 tariff references and 3 duplicate shows.
 */
using UnityEngine;
using Xunit;

public class tools
{
    static string check(int o, int type)
    {
        scene s = scene.open("tools", 1, o);
        s.exec("type.value = " + type);
        s.exec("doit()");
        // An active start button is taken as the sign that the check has ended.
        Assert.Equal("True", s.exec("doitbutton.activeSelf"));
        return s.exec("results.text");
    }

    // a show tomorrow with two tariffs: the checks look at the shows of the last 31 days and after
    static int show(int o, int room)
    {
        // The show is set for tomorrow at 20:00 by the database clock, so it falls inside the
        // checked window whatever day the test runs. With two tariffs, the valid indexes are 0 and
        // 1.
        return db.insert($"INSERT INTO shows(owner,dt,showname,room,prices) VALUES ({o},DATE(NOW()) + INTERVAL 1 DAY + INTERVAL 20 HOUR,'Phèdre',{room},'Plein:20:0:0:0:0;Repas:12:1:1:0:0')");
    }

    [Fact]
    public void journal_row_altered_is_found()
    {
        db.owner(510);
        foreach (string v in new[] { "40,5.5,2.2,42.2,'Espèces'", "10,20,2,12,'Espèces'", "15,20,3,18,'Carte bancaire'" })
        {
            int id = db.insert($"INSERT INTO journaux(owner,ht,ttva,tva,ttc,mp,spectacle,reason) VALUES (510,{v},'Phèdre','vente')");
            // Each row's md5 hashes its fields joined by '|'. md5bis hashes the previous row's
            // md5bis, or an empty string for the first row, followed by this row's md5. This
            // chains the rows, so editing one row no longer matches its hashes.
            db.sql($"UPDATE journaux SET md5=MD5(CONCAT_WS('|',id,timestamp,ht,ttva,tva,ttc,mp,spectacle,reason)), md5bis=MD5(CONCAT(IFNULL((SELECT p.b FROM "
                + $"(SELECT md5bis b FROM journaux WHERE owner=510 AND id<{id} ORDER BY id DESC LIMIT 1) p),''),md5)) WHERE id={id}");
        }
        Assert.Contains("2 élément analysés, 0 éléments corrompus\n<color=#008000ff>Vérification réalisée avec succès", check(510, 0));
        // Changing ttc without rehashing must be reported as one corrupt row.
        db.sql("UPDATE journaux SET ttc=12.5 WHERE owner=510 AND ttc=12");
        Assert.Contains("2 élément analysés, 1 éléments corrompus\n<color=#800000ff>Echec de la vérification", check(510, 0));
    }

    [Fact]
    public void stop_then_start_again_finds_the_duplicates()
    {
        // An owner with no rows gives 0 analysed and 0 corrupt, which is reported as a success.
        Assert.Contains("0 élément analysés, 0 éléments corrompus\n<color=#008000ff>", check(db.owner(571), 0));
        int a = show(571, db.insert("INSERT INTO rooms(owner,shortname) VALUES (571,'GS')"));
        db.sql($"INSERT INTO reserves(owner,showid,firstname,types,origin) VALUES (571,{a},'Paul','0','web'),(571,{a},'Paul','0','web')");
        scene s = scene.open("tools", 1, 571);
        dynamic m = s.main;
        m.doit();
        // Waits until the journal check is under way before stopping it.
        Engine.RunUntil(() => m.results.text.Contains("journal"), 5000);
        s.cloud.gameObject.SetActive(false); // the journal's answer comes after the stop and the new start
        m.stop();
        Engine.Run(50);
        m.type.value = 1;
        m.doit();
        Engine.Run(50);
        s.cloud.gameObject.SetActive(true);
        // settle lets the held answers arrive; the duplicate report must still be what is on
        // screen.
        s.settle();
        Assert.Contains("Paul  Phèdre GS", s.exec("results.text"));
    }

    [Fact]
    public void request_error_gives_the_start_button_back()
    {
        scene s = scene.open("tools", 1, db.owner(570));
        // After the first successful answer, every later request goes to an unreachable local
        // port, so each run fails on its next list request.
        s.cloud.OnSuccess += x => s.cloud.endpoint = "http://127.0.0.1:9/";
        foreach (string list in new[] { "spectacles", "salles" })
        {
            s.exec("doit()");
            // Each failing run must name the list it could not fetch and give the start button
            // back.
            Assert.Equal("Erreur à la récupération de la liste des " + list + " True", s.exec("results.text") + " " + s.exec("doitbutton.activeSelf"));
        }
    }

    [Fact]
    public void duplicate_reservations_are_found()
    {
        db.owner(511);
        int room = db.insert("INSERT INTO rooms(owner,shortname) VALUES (511,'GS')");
        int a = show(511, room);
        // Paul's two rows differ only by an origin suffix and must count as one duplicate pair.
        // Eve's rows differ in types and refunds and must not. r is taken as the first inserted
        // id.
        int r = db.insert($"INSERT INTO reserves(owner,showid,firstname,types,refunded,origin) VALUES (511,{a},'Paul','0;1','','web (TREF=777)'),(511,{a},'Paul','0;1','','web (TREF=777) bis'),"
            + $"(511,{a},'Eve','0;1','1;0','web (TREF=777)'),(511,{a},'Eve','0','','web (TREF=777)')");
        string res = check(511, 1);
        Assert.Contains($"Doublon trouvé ({r},{r + 1}) : Paul  Phèdre GS ", res);
        Assert.Contains("4 élément analysés, 1 doublons de réservations trouvés", res);
    }

    [Fact]
    public void tariff_index_out_of_range_is_found()
    {
        db.owner(512);
        int a = show(512, 0);
        // The second reservation's tariff #2 lies past the show's two tariffs.
        int r = db.insert($"INSERT INTO reserves(owner,showid,types) VALUES (512,{a},'0;1'),(512,{a},'1;2')");
        string res = check(512, 2);
        Assert.Contains($"Erreur de référence au tarif #2pour le spectacle:{a} id resa:{r + 1}", res);
        Assert.Contains("2 élément analysés, 1 erreurs de références trouvés", res);
    }

    [Fact]
    public void duplicate_shows_are_found()
    {
        db.owner(513);
        // a and b share the same room and time; the third show, in room 2, is not a duplicate.
        int a = show(513, 1), b = show(513, 1);
        show(513, 2);
        string res = check(513, 3);
        Assert.Contains($"Doublon trouvé [Phèdre] [", res);
        Assert.Contains($"]: spectacles:{a} et {b}", res);
        Assert.Contains("3 élément analysés, 1 erreurs de doublons trouvés", res);
    }
}
