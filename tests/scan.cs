using System;
using System.Globalization;
using UnityEngine.SceneManagement;
using Xunit;

// door scanning: mainscan through the scan scene
public class scan
{
    int room, show, jean, refunded, paul, partner, user;

    // a show in an hour with a place and a repas tariff, and its reservations
    scene open(int owner, int second = 0)
    {
        db.owner(owner);
        room = db.insert($"INSERT INTO rooms(owner,shortname,capacity) VALUES({owner},'GS',100)");
        // Tariff 0 is Plein at 20€ and tariff 1 is Repas; the types fields below are indexes into
        // this list.
        show = db.insert($"INSERT INTO shows(owner,dt,showname,room,prices,tva) VALUES({owner},NOW() + INTERVAL 1 HOUR,'Phèdre',{room},'Plein:20:0:0:0:0;Repas:12:1:0:0:0','5.5')");
        user = db.insert($"INSERT INTO users(owner,email) VALUES({owner},'bob@paradise.example')");
        // Three tickets, so only ranks 1 to 3 are valid; refusals tries rank 4 and rank 0.
        jean = db.insert($"INSERT INTO reserves(owner,showid,firstname,lastname,types,printed) VALUES({owner},{show},'Jean','Dupont','0;0;1','1;1;1')");
        // Only the second ticket is refunded, so the first one still counts in the stats.
        refunded = db.insert($"INSERT INTO reserves(owner,showid,types,printed,refunded) VALUES({owner},{show},'0;0','1;1','0;1')");
        // Already scanned: the id before '$' lets the refusal name the scanning user by email, and
        // the text after it is the scan time.
        paul = db.insert($"INSERT INTO reserves(owner,showid,types,printed,scanned) VALUES({owner},{show},'0','1','{user}$01/01/2026 20:00:00')");
        // The TREF number is the one carried in the partner codes scanned below.
        partner = db.insert($"INSERT INTO reserves(owner,showid,types,printed,origin) VALUES({owner},{show},'0;0','1;1','web (TREF=12345678)')");
        scene s = second == 0 ? scene.open("scan", 7, owner) : scene.open("scan", 7, owner, second);
        // Option 0 is the 'Choisissez un spectacle...' placeholder, so 1 is this show, the only
        // one listed.
        s.exec("showdd.value = 1");
        // The change handler is called after the value is set, and stats and scans are counted
        // against the selected show.
        s.exec("selectedshowchange()");
        return s;
    }

    string code(scene s, int resid, int rank)
    {
        return s.exec($"ticket {resid} {rank}");
    }

    [Fact]
    public void showsofownerfromthreehoursagobydate()
    {
        int owner = db.owner(101);
        int r = db.insert($"INSERT INTO rooms(owner,shortname) VALUES({owner},'PS')");
        db.sql($"INSERT INTO shows(owner,dt,showname,room) VALUES({owner},'2030-01-02 20:00:00','Tard',{r}),({owner},NOW() - INTERVAL 4 HOUR,'Passé',{r}),({owner},'2030-01-01 20:00:00','Tôt',{r})");
        scene s = scene.open("scan", 7, owner);
        Assert.Equal("Choisissez un spectacle... | 01/01/2030 20:00:00 PS Tôt | 02/01/2030 20:00:00 PS Tard", s.exec("showdd.options"));
    }

    [Fact]
    public void choosingashowcountsitsprintedplaces()
    {
        scene s = open(102);
        // places only, refunded and repas left out: 2 + 1 + 1 + 2, one of them scanned
        Assert.Equal("1/6 scannés (16.67%)", s.exec("stats.text"));
    }

    [Fact]
    public void scanningaticketmarksitscanned()
    {
        scene s = open(103);
        s.exec($"coderead({code(s, jean, 2)})");
        Assert.EndsWith("Jean Dupont Plein 20€", s.exec("lastscanokdetail.text"));
        string scanned = db.sql($"SELECT scanned FROM reserves WHERE id={jean}");
        // Scanned holds one slot per ticket, separated by ';', each as 'login$date'. The scene
        // runs as login 7, so scanning rank 2 of 3 fills only the middle slot.
        Assert.Matches(@"""scanned"":"";7\$[0-9/]+ [0-9:]+;""", scanned);
    }

    [Fact]
    public void refusals()
    {
        scene s = open(104);
        s.exec($"coderead({code(s, 999999, 1)})");
        Assert.Equal("Réservation introuvable pour le spectacle sélectionné", s.exec("dlg.message.text"));
        s.exec($"coderead({code(s, refunded, 2)})");
        Assert.Equal("Ticket remboursé", s.exec("dlg.message.text"));
        s.exec($"coderead({code(s, paul, 1)})");
        Assert.Equal("Ticket valide pour ce spectacle mais déjà scanné par bob@paradise.example le 01/01/2026 20:00:00", s.exec("dlg.message.text"));
        s.exec($"coderead({code(s, jean, 4)})");
        Assert.Equal("Numéro d'indice invalide pour cette réservation", s.exec("dlg.message.text"));
        s.exec($"coderead({code(s, jean, 0)})");
        Assert.Equal("Numéro d'indice de la réservation invalide", s.exec("dlg.message.text"));
        s.exec("coderead(pas un code)");
        Assert.Equal("Erreur à la lecture du code", s.exec("dlg.message.text"));
        // None of the refusals may write a scan.
        Assert.Equal("", db.sql($"SELECT id FROM reserves WHERE id IN ({jean},{refunded}) AND scanned<>''"));
    }

    [Fact]
    public void partnercodescanswholereservation()
    {
        scene s = open(105);
        // With this on, one partner code marks every ticket of the reservation.
        s.exec("scanallticketforreservation.isOn = true");
        s.exec($"coderead(PB{new string('0', 16)}12345678002)");
        s.exec("wait 2500");
        Assert.Matches(@"""scanned"":""7\$[^;]+;7\$[^;]+""", db.sql($"SELECT scanned FROM reserves WHERE id={partner}"));
        // Same digits with the PO prefix: every ticket is already scanned, so the code is refused.
        s.exec($"coderead(PO{new string('0', 16)}12345678002)");
        Assert.StartsWith("Ticket valide pour ce spectacle mais déjà scanné", s.exec("dlg.message.text"));
    }

    [Fact]
    public void externalscannerreadslinebyline()
    {
        scene s = open(106);
        s.exec("useexternalscanner.isOn = true");
        // Codes arrive as text, and each newline ends one code.
        s.exec($"fromextrenalscranncer.text += {code(s, jean, 1)}\\n");
        Assert.EndsWith("Jean Dupont Plein 20€", s.exec("lastscanokdetail.text"));
        s.exec($"fromextrenalscranncer.text += {code(s, refunded, 2)}\\n");
        // With the external scanner, a refusal shows in the last-scan line, and dlg.dlgresult is
        // still 0 at the end.
        Assert.EndsWith(" Ticket remboursé", s.exec("lastscanokdetail.text"));
        s.exec($"fromextrenalscranncer.text += PB{new string('0', 16)}12345678001\\n");
        // The partner reservation has no names, hence the blanks before the tariff.
        Assert.EndsWith("   Plein 20€", s.exec("lastscanokdetail.text"));
        Assert.Equal("0", s.exec("dlg.dlgresult"));
    }

    [Fact]
    public void anotherscannersscanrefreshesstats()
    {
        scene s = open(107);
        s.exec("wait 1200");
        // This scan is written straight to the database as another login, and the refresh during
        // the wait picks it up: 2 of 6 places gives 33.33%.
        db.sql($"UPDATE reserves SET scanned='1$01/01/2026 20:00:00' WHERE id={jean}");
        s.exec("wait 2500");
        Assert.Equal("2/6 scannés (33.33%)", s.exec("stats.text"));
    }

    [Fact]
    public void changeownerthenback()
    {
        int other = db.owner(109);
        int r = db.insert($"INSERT INTO rooms(owner,shortname) VALUES({other},'CAV')");
        db.sql($"INSERT INTO shows(owner,dt,showname,room) VALUES({other},'2030-01-01 20:00:00','Cyrano',{r})");
        // The second owner is passed in so it is index 1 in the owners list.
        scene s = open(108, other);
        s.exec("ddownerslist.value = 1");
        s.exec("onddownerchange()");
        Assert.Equal(other, login.loginowner);
        Assert.Equal("Choisissez un spectacle... | 01/01/2030 20:00:00 CAV Cyrano", s.exec("showdd.options"));
        // Back goes to build index 1 and restores the first owner.
        s.exec("onback()");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(108, login.loginowner);
    }
}
