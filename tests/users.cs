/*
 * Drives the users scene with text commands and checks both the on-screen list and the users and
 * sms tables. open seeds an admin whose password is stored encrypted, row builds the command
 * prefix for one list entry, and rows reads the list back as text. select parses db.sql's JSON
 * answer. The tests cover editing, cloning, deleting, the SMS invitation and the rules that enable
 * the OK and SMS buttons.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

// the users screen: mainpeople's list and the userprops dialog through the users scene
public class users
{
    /// <summary>
    /// Holds the encrypted form of "secret", filled by CryptString and inserted as the stored
    /// password.
    /// </summary>
    string pw;

    // one user with a password, the scene open on his owner
    scene open(int owner, string others = "")
    {
        db.owner(owner);
        new pcloud().CryptString("secret", ref pw, 0);
        // others is appended after the first VALUES tuple, so it must begin with a comma, as in
        // listandeditsaves.
        db.sql($"INSERT INTO users(owner,email,firstname,lastname,phone,status,pw) VALUES({owner},'ana@paradise.example','Ana','Roux','0601020304','admin','{pw}'){others}");
        return scene.open("users", 7, owner);
    }

    static string row(int i)
    {
        // Command path to the second component of the i-th list entry, which receives onedit,
        // onclone and ondelete.
        return $"itemsparent.transform.children[{i}].gameObject.components[1].";
    }

    static string[] rows(scene s)
    {
        return s.root.GetComponentsInChildren<userlistref>().Select(r => r.firstname.text + " " + r.lastname.text + " " + r.infos.text).ToArray();
    }

    static List<Dictionary<string, string>> select(string q)
    {
        string b = db.sql(q);
        // An empty answer means no rows and returns an empty list instead of being parsed as JSON.
        return b == "" ? new List<Dictionary<string, string>>() : JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(b);
    }

    [Fact]
    public void listandeditsaves()
    {
        scene s = open(700, ",(700,'','Marc','Blanc','','scan','')");
        // Marc has no email and no phone, so his line ends in two spaces.
        Assert.Equal(new[] { "Ana Roux ana@paradise.example 0601020304", "Marc Blanc  " }, rows(s));
        s.exec(row(0) + "onedit()");
        Assert.Equal("True False", s.exec("userprop.activeSelf") + " " + s.exec("users.activeSelf"));
        // The dialog shows the password decrypted.
        Assert.Equal("secret admin", s.exec("up.pw.text") + " " + s.exec("up.status.ifstatus.text"));
        s.exec("up.phone.text = 0611223344");
        s.exec("up.pw.text = neuf");
        s.exec("up.status.ifstatus.text = scan");
        s.exec("up.onok()");
        Dictionary<string, string> u = select("SELECT phone,status,pw FROM users WHERE owner=700 AND firstname='Ana'")[0];
        string clear = "";
        // The stored value must decrypt to the new password and must not equal it in clear.
        Assert.True(pcloud.DecryptString(u["pw"], ref clear));
        Assert.Equal("0611223344 scan neuf", u["phone"] + " " + u["status"] + " " + clear);
        Assert.NotEqual("neuf", u["pw"]);
        Assert.Equal(new[] { "Ana Roux ana@paradise.example 0611223344", "Marc Blanc  " }, rows(s));
        // Saving closes the dialog and shows the list again.
        Assert.Equal("False True", s.exec("userprop.activeSelf") + " " + s.exec("users.activeSelf"));
    }

    [Fact]
    public void cloneanddelete()
    {
        scene s = open(701);
        s.exec(row(0) + "onclone()");
        // A clone opens in creation mode with the source's fields, password included.
        Assert.Equal("True Ana secret", s.exec("up.thisiscreation") + " " + s.exec("up.firstname.text") + " " + s.exec("up.pw.text"));
        s.exec("up.firstname.text = Anna");
        s.exec("up.onok()");
        Assert.Equal("Ana Anna", string.Join(" ", select("SELECT firstname FROM users WHERE owner=701 AND lastname='Roux' ORDER BY id").Select(x => x["firstname"])));
        Assert.Equal(new[] { "Ana Roux ana@paradise.example 0601020304", "Anna Roux ana@paradise.example 0601020304" }, rows(s));
        // Deleting the first entry removes Ana and keeps the clone.
        s.exec(row(0) + "ondelete()");
        Assert.Equal("Anna", string.Join(" ", select("SELECT firstname FROM users WHERE owner=701").Select(x => x["firstname"])));
        Assert.Equal(new[] { "Anna Roux ana@paradise.example 0601020304" }, rows(s));
    }

    [Fact]
    public void smsinvitation()
    {
        scene s = open(702);
        s.exec("edit(0)");
        s.exec("up.sendsmsinvitation()");
        Dictionary<string, string> sms = select("SELECT loginid,phone,text FROM sms WHERE owner=702")[0];
        // The SMS row carries the 7 passed to scene.open as loginid and the user's phone, and its
        // text includes the clear password.
        Assert.Equal("7 0601020304", sms["loginid"] + " " + sms["phone"]);
        Assert.Equal("Bonjour Ana\nMerci de ne pas répondre à ce message.\nVoici vos informations de connexion à Paradise\nIdentifiant:\nana@paradise.example\nMot de passe:\nsecret", sms["text"]);
        Assert.Equal("Information SMS posté", s.exec("up.dlg.title.text") + " " + s.exec("up.dlg.message.text"));
        s.exec("up.dlg.onok()");
        // With an unreachable endpoint, the next send fails with a generic message.
        s.exec("cloud.endpoint = http://127.0.0.1:9/");
        s.exec("up.sendsmsinvitation()");
        Assert.Equal("Erreur Echec", s.exec("up.dlg.title.text") + " " + s.exec("up.dlg.message.text"));
        // An error text put in mainstats.sendsmserror shows in the dialog after a short wait, and
        // the field is then cleared.
        mainstats.sendsmserror = "crédit épuisé";
        s.exec("wait 10");
        Assert.Equal("Erreur lors de l'envoi d'un sms crédit épuisé", s.exec("up.dlg.message.text"));
        Assert.Equal("", mainstats.sendsmserror);
    }

    [Fact]
    public void okandsmsbuttonrules()
    {
        scene s = open(703);
        s.exec("edit(0)");
        Assert.Equal("True True", s.exec("up.okbutton.activeSelf") + " " + s.exec("up.sendinvitationsmsbutton.activeSelf"));
        foreach (string f in new[] { "firstname", "lastname", "pw" })
        {
            string v = s.exec($"up.{f}.text");
            s.exec($"up.{f}.text = ");
            Assert.Equal(f + " False", f + " " + s.exec("up.okbutton.activeSelf"));
            s.exec($"up.{f}.text = {v}");
        }
        Assert.Equal("True", s.exec("up.okbutton.activeSelf"));
        // A nine-digit phone, an email without @, and an email with nothing before the @ each
        // disable the SMS button.
        foreach ((string f, string v) in new[] { ("phone", "060102030"), ("email", "ana.paradise.example"), ("email", "@paradise.example") })
        {
            string keep = s.exec($"up.{f}.text");
            s.exec($"up.{f}.text = {v}");
            Assert.Equal(v + " False", v + " " + s.exec("up.sendinvitationsmsbutton.activeSelf"));
            s.exec($"up.{f}.text = {keep}");
        }
        Assert.Equal("True", s.exec("up.sendinvitationsmsbutton.activeSelf"));
    }
}
