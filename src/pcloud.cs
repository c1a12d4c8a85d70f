/*
 * Sends SQL text to a gateway over HTTP GET and hands the answers back through events. There are
 * two independent channels. Channel 1 (www, currequest, OnSuccess/OnError) carries every query
 * call and holds one request at a time; channel 3 (www3, OnSuccess3/OnError3) only carries
 * getshowdirtycount. Calls return 0 when sent and -1 when their channel is busy. Update delivers
 * the body in a later frame, and callers pass it to a parse method to refill the matching list.
 * The class also computes MD5 checks over the transaction journal and AES-encrypts short strings
 * with a fixed key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class pcloud : MonoBehaviour
{
    public string endpoint = "http://www.ticketgateway.example/zp/mysqlgateway2.php54";

    public GameObject waitpanel;
    /// <summary>
    /// Number of coming channel-1 queries that skip the wait panel: set to 2, the next two calls
    /// show nothing and the third shows it again.
    /// </summary>
    public int hidewaitpanel = 0;

    // 1 while the request of channel 1 runs
    public int currequest = 0;
    UnityWebRequest www;
    UnityWebRequest www3;
    /// <summary>
    /// Kept so the channel-3 answer can name the show it was asked for.
    /// </summary>
    int dirtycountshowid;

    public delegate void _OnSuccess(string s);
    /// <summary>
    /// A single answer reaches every subscriber, so subscribers remove themselves when it arrives.
    /// </summary>
    public event _OnSuccess OnSuccess;
    public delegate void _OnError(string s);
    public event _OnError OnError;
    public delegate void _OnSuccess3(string s);
    public event _OnSuccess3 OnSuccess3;
    public delegate void _OnError3(string s);
    public event _OnError3 OnError3;

    [Serializable]
    public class p_show
    {
        public int id;
        public DateTime dt;
        public string showname = "";
        public int room;
        public string prices = "";
        public string tva = "";
        public string peoples = "";
        public string status = "";
        public string internalid = "";
        public double normalshowprice;
        public double dauteur;
        public double frais;
        public double astpcnv;
    }

    [Serializable]
    public class p_room
    {
        public int id;
        public string shortname = "";
        public string name = "";
        public string postaladdress = "";
        public int capacity;
    }

    [Serializable]
    public class p_user
    {
        public int id;
        public string email = "";
        public string firstname = "";
        public string lastname = "";
        public string phone = "";
        public string postaladd = "";
        public string titre = "";
        public string nationalite = "";
        public string numss = "";
        public string numcongesspectacle = "";
        public string datenaissance = "";
        public string lieunaissance = "";
        public string status = "";
        public string pw = "";
    }

    [Serializable]
    public class p_reserve
    {
        /// <summary>
        /// Stays -1 unless a server row sets it.
        /// </summary>
        public int id = -1;
        public int showid;
        public DateTime date;
        public string firstname = "";
        public string lastname = "";
        public string email = "";
        public string phone = "";
        public string comment = "";
        public string types = "";
        public string printed = "";
        public string scanned = "";
        public string refunded = "";
        public string origin = "";
        public string tpayd = "";
    }

    [Serializable]
    public class p_journal
    {
        public int id;
        public DateTime timestamp;
        public double ht;
        public double ttva;
        public double tva;
        public double ttc;
        public string mp = "";
        public string spectacle = "";
        public string reason = "";
        public string md5 = "";
        public string md5bis = "";
        /// <summary>
        /// These are not server columns: parsejournaux fills them for comparison with md5 and
        /// md5bis.
        /// </summary>
        public string computedmd5 = "";
        public string computedmd5bis = "";
    }

    [Serializable]
    public class p_pm
    {
        public int id;
        public string title = "";
        public double fixedvalue;
    }

    [Serializable]
    public class p_sc
    {
        public int id;
        public DateTime dt;
        public double amount;
        public string reason = "";
    }

    [Serializable]
    public class p_owner
    {
        public int id;
        public string name = "";
    }

    public List<p_show> p_shows = new List<p_show>();
    public List<p_room> p_rooms = new List<p_room>();
    public List<p_user> p_users = new List<p_user>();
    public List<p_reserve> p_reserves = new List<p_reserve>();
    public List<p_journal> p_journaux = new List<p_journal>();
    public List<p_pm> p_pms = new List<p_pm>();
    public List<p_sc> p_scs = new List<p_sc>();

    // the owners the signed-in user acts for
    public static List<p_owner> p_owners = new List<p_owner>();

    /// <summary>
    /// Its 32 UTF-8 bytes make the key an AES-256 key.
    /// </summary>
    static readonly byte[] key = Encoding.UTF8.GetBytes("Paradise*billetterie*2024*cle!!!");

    /// <summary>
    /// The invariant culture reads 5.5 with a dot. The date format is the one q(DateTime) writes,
    /// so dates go out and come back in one form.
    /// </summary>
    static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture, DateFormatString = "yyyy-MM-dd HH:mm:ss" };

    // answers are handed on here, in a later frame than the call
    void Update()
    {
        if (www != null && www.isDone)
        {
            UnityWebRequest r = www;
            // www and currequest are cleared before the handlers run, so a handler can start the
            // next query at once, as mainpeople.onchangesuccess does through refresh.
            www = null;
            currequest = 0;
            if (waitpanel != null)
                waitpanel.SetActive(false);
            if (r.isNetworkError || r.isHttpError)
            {
                if (OnError != null)
                    OnError(r.isHttpError ? r.downloadHandler.text : r.error);
            }
            else if (OnSuccess != null)
                OnSuccess(r.downloadHandler.text);
            r.Dispose();
        }
        if (www3 != null && www3.isDone)
        {
            UnityWebRequest r = www3;
            www3 = null;
            if (r.isNetworkError || r.isHttpError)
            {
                if (OnError3 != null)
                    OnError3(r.isHttpError ? r.downloadHandler.text : r.error);
            }
            else
            {
                List<Dictionary<string, string>> rows = parse<Dictionary<string, string>>(r.downloadHandler.text);
                // No row means there is no show with that id for that owner.
                if (rows.Count == 0)
                {
                    if (OnError3 != null)
                        OnError3("Spectacle introuvable");
                }
                else if (OnSuccess3 != null)
                    OnSuccess3(rows[0]["dirtycount"] + "*" + dirtycountshowid.ToString());
            }
            r.Dispose();
        }
    }

    UnityWebRequest send(string Q)
    {
        // The whole statement travels escaped in the query parameter.
        UnityWebRequest r = UnityWebRequest.Get(endpoint + "?query=" + UnityWebRequest.EscapeURL(Q));
        r.SendWebRequest();
        return r;
    }

    int query(string Q, bool waitpanel = true)
    {
        // A busy channel sends nothing and leaves the wait panel as it is.
        if (currequest != 0)
            return -1;
        currequest = 1;
        if (hidewaitpanel > 0)
            hidewaitpanel--;
        else if (waitpanel && this.waitpanel != null)
            this.waitpanel.SetActive(true);
        www = send(Q);
        return 0;
    }

    static string q(string s)
    {
        // Wraps the text in single quotes and doubles backslashes and quotes: a\b'c becomes
        // 'a\\b''c'.
        return "'" + s.Replace("\\", "\\\\").Replace("'", "''") + "'";
    }

    static string q(double d)
    {
        // The invariant culture keeps 5.5 from becoming 5,5 under a French locale; numbers go
        // unquoted.
        return d.ToString(CultureInfo.InvariantCulture);
    }

    static string q(DateTime d)
    {
        return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
    }

    public int getshows(int owner, bool waitpanel = true)
    {
        return query("SELECT * FROM shows WHERE owner=" + owner.ToString(), waitpanel);
    }

    public int getrooms(int owner, bool waitpanel = true)
    {
        return query("SELECT * FROM rooms WHERE owner=" + owner.ToString(), waitpanel);
    }

    public int getusers(int owner, bool waitpanel = true)
    {
        return query("SELECT * FROM users WHERE owner=" + owner.ToString(), waitpanel);
    }

    public int getreserves(int showid, int owner, bool waitpanel = true)
    {
        return query("SELECT * FROM reserves WHERE owner=" + owner.ToString() + " AND showid=" + showid.ToString(), waitpanel);
    }

    public int getreserves2(string where, int owner, bool waitpanel = true)
    {
        // The caller's condition sits in parentheses so an OR inside it stays under the owner
        // filter: "a=1 OR b=2" gives owner=7 AND (a=1 OR b=2).
        return query("SELECT * FROM reserves WHERE owner=" + owner.ToString() + " AND (" + where + ")", waitpanel);
    }

    public int gettransactions(int owner, bool waitpanel = true)
    {
        // Ordered by id because parsejournaux chains each row to the one before it.
        return query("SELECT * FROM journaux WHERE owner=" + owner.ToString() + " ORDER BY id", waitpanel);
    }

    public int getsc(int owner, bool waitpanel = true)
    {
        return query("SELECT * FROM sc WHERE owner=" + owner.ToString(), waitpanel);
    }

    public int getpms(int owner, bool waitpanel = true)
    {
        return query("SELECT * FROM pms WHERE owner=" + owner.ToString(), waitpanel);
    }

    // channel 3: answers OnSuccess3("<dirtycount>*<showid>")
    public int getshowdirtycount(int owner, int showid)
    {
        // Channel 3 counts as busy only while its own request runs, so this works while channel 1
        // is busy, and it never shows the wait panel.
        if (www3 != null)
            return -1;
        dirtycountshowid = showid;
        www3 = send("SELECT dirtycount FROM shows WHERE owner=" + owner.ToString() + " AND id=" + showid.ToString());
        return 0;
    }

    public int scanned(int loginid, int resid, string scanned, int showid, int owner)
    {
        return query("UPDATE reserves SET scanned=" + q(scanned) + " WHERE id=" + resid.ToString() + " AND owner=" + owner.ToString());
    }

    public int updateshow(int owner, int loginid, p_show show)
    {
        // Rewrites every column of the show from the object, so fields the caller left at their
        // defaults are written too.
        return query("UPDATE shows SET dt=" + q(show.dt) + ",showname=" + q(show.showname) + ",room=" + show.room.ToString() + ",prices=" + q(show.prices)
            + ",tva=" + q(show.tva) + ",peoples=" + q(show.peoples) + ",status=" + q(show.status) + ",internalid=" + q(show.internalid)
            + ",normalshowprice=" + q(show.normalshowprice) + ",dauteur=" + q(show.dauteur) + ",frais=" + q(show.frais) + ",astpcnv=" + q(show.astpcnv)
            + " WHERE id=" + show.id.ToString() + " AND owner=" + owner.ToString());
    }

    // the SMS goes to the outbox that the SMS provider reads
    public int sendsms(int loginid, string phone, string text, int owner)
    {
        return query("INSERT INTO sms(owner,loginid,phone,text) VALUES(" + owner.ToString() + "," + loginid.ToString() + "," + q(phone) + "," + q(text) + ")");
    }

    string userfields(p_user u)
    {
        // The id is not among these fields: updateuser names it in WHERE, and adduser sends none.
        return "email=" + q(u.email) + ",firstname=" + q(u.firstname) + ",lastname=" + q(u.lastname) + ",phone=" + q(u.phone) + ",postaladd=" + q(u.postaladd)
            + ",titre=" + q(u.titre) + ",nationalite=" + q(u.nationalite) + ",numss=" + q(u.numss) + ",numcongesspectacle=" + q(u.numcongesspectacle)
            + ",datenaissance=" + q(u.datenaissance) + ",lieunaissance=" + q(u.lieunaissance) + ",status=" + q(u.status) + ",pw=" + q(u.pw);
    }

    public int adduser(int owner, p_user user)
    {
        return query("INSERT INTO users SET owner=" + owner.ToString() + "," + userfields(user));
    }

    public int updateuser(int owner, p_user user)
    {
        return query("UPDATE users SET " + userfields(user) + " WHERE id=" + user.id.ToString() + " AND owner=" + owner.ToString());
    }

    public int deleteuser(int owner, int id)
    {
        return query("DELETE FROM users WHERE id=" + id.ToString() + " AND owner=" + owner.ToString());
    }

    static List<T> parse<T>(string s)
    {
        // An empty body gives an empty list without parsing.
        if (s.Length == 0)
            return new List<T>();
        return JsonConvert.DeserializeObject<List<T>>(s, settings);
    }

    public void parseshows(string s)
    {
        p_shows = parse<p_show>(s);
    }

    public void parserooms(string s)
    {
        p_rooms = parse<p_room>(s);
    }

    public void parseusers(string s)
    {
        p_users = parse<p_user>(s);
    }

    public void parsereserves(string s, bool append = false)
    {
        // With append, rows from several answers accumulate, for example from successive
        // getreserves2 calls.
        if (!append)
            p_reserves = new List<p_reserve>();
        p_reserves.AddRange(parse<p_reserve>(s));
    }

    public void parsepms(string s)
    {
        p_pms = parse<p_pm>(s);
    }

    public void parsesc(string s)
    {
        p_scs = parse<p_sc>(s);
    }

    static string md5(string s)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
    }

    // each row's md5 is over its own fields, its md5bis chains it to the row before
    public void parsejournaux(string s)
    {
        // The body is parsed twice, into typed rows for the list and into string dictionaries for
        // hashing, and the two are matched by position.
        p_journaux = parse<p_journal>(s);
        List<Dictionary<string, string>> raws = parse<Dictionary<string, string>>(s);
        string previous = "";
        for (int i = 0; i < p_journaux.Count; i++)
        {
            Dictionary<string, string> r = raws[i];
            // The hash covers the row's fields as strings, joined by "|" in this fixed order.
            p_journaux[i].computedmd5 = md5(string.Join("|", r["id"], r["timestamp"], r["ht"], r["ttva"], r["tva"], r["ttc"], r["mp"], r["spectacle"], r["reason"]));
            p_journaux[i].computedmd5bis = md5(previous + p_journaux[i].computedmd5);
            // previous takes the stored md5bis, not the computed one. Each row is therefore
            // checked against what the server holds, and one bad row does not spoil the next row's
            // check. For the first row previous is empty, so computedmd5bis is the md5 of
            // computedmd5.
            previous = p_journaux[i].md5bis;
        }
    }

    public int getshowposfromid(int id)
    {
        // Gives -1 when no element has that id, as do the other lookups.
        return p_shows.FindIndex(x => x.id == id);
    }

    public int getroomposfromid(int id)
    {
        return p_rooms.FindIndex(x => x.id == id);
    }

    public int getuserposfromid(int id)
    {
        return p_users.FindIndex(x => x.id == id);
    }

    public int getreserveposfromid(int id)
    {
        return p_reserves.FindIndex(x => x.id == id);
    }

    public void sortshowbydate()
    {
        p_shows = p_shows.OrderBy(x => x.dt).ToList();
    }

    static byte[] makeiv(int n)
    {
        // MD5 gives 16 bytes, the AES block and IV size; the same n always gives the same IV.
        return MD5.HashData(BitConverter.GetBytes(n));
    }

    // Base64 of IV + AES cipher text
    public bool CryptString(string clear, ref string crypted, int n)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            byte[] iv = makeiv(n);
            // EncryptCbc pads with PKCS7: a 10-byte text gives 16 cipher bytes, 32 bytes with the
            // IV, and 44 Base64 characters.
            byte[] c = aes.EncryptCbc(Encoding.UTF8.GetBytes(clear), iv);
            crypted = Convert.ToBase64String(iv.Concat(c).ToArray());
        }
        // The result goes out through crypted; the method returns true whenever no exception is
        // thrown.
        return true;
    }

    public static bool DecryptString(string crypted, ref string clear)
    {
        try
        {
            byte[] all = Convert.FromBase64String(crypted);
            // The input needs 16 bytes of IV plus at least one 16-byte block.
            if (all.Length < 32)
                return false;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] d = aes.DecryptCbc(all.Skip(16).ToArray(), all.Take(16).ToArray());
                // The strict decoder throws on invalid UTF-8. The catch turns that into false,
                // just as it does for bad Base64 and bad padding.
                clear = new UTF8Encoding(false, true).GetString(d);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
