/*
 * Drives one pcloud on channel 1 against a real server. It covers a write answered a frame later,
 * a busy second call, an HTTP error reaching OnError, and a CryptString and DecryptString round
 * trip.
 */
using UnityEngine;
using Xunit;

// pcloud, the client of the ticket server, as the scenes hold it
public class cloud
{
    [Fact]
    public void answersinalaterframeerrorsthroughonerror()
    {
        int owner = db.owner(110);
        int show = db.insert($"INSERT INTO shows(owner,showname) VALUES({owner},'Bérénice')");
        int res = db.insert($"INSERT INTO reserves(owner,showid,types) VALUES({owner},{show},'0')");
        pcloud c = scene.open("scan", 7, owner).cloud;
        string ok = null, err = null;
        c.OnSuccess += s => ok = s;
        c.OnError += s => err = s;
        Assert.Equal(0, c.scanned(7, res, "7$01/01/2026 20:00:00", show, owner));
        // Channel 1 still holds the scan, so this call is refused.
        Assert.Equal(-1, c.getshows(owner));
        // Nothing arrives in the same frame as the call.
        Assert.Null(ok);
        Engine.RunUntil(() => c.currequest == 0, 5000);
        Assert.Equal("1", ok);
        Assert.Contains("\"dirtycount\":\"2\"", db.sql($"SELECT dirtycount FROM shows WHERE id={show}"));
        c.getreserves2("nosuchcolumn=1", owner);
        Engine.RunUntil(() => c.currequest == 0, 5000);
        Assert.Contains("Unknown column 'nosuchcolumn'", err);
        string code = "", clear = "";
        c.CryptString("BT2" + res + ".1", ref code, 0);
        Assert.True(pcloud.DecryptString(code, ref clear));
        Assert.Equal("BT2" + res + ".1", clear);
        // Text that is not a well-formed cipher gives false rather than an exception.
        Assert.False(pcloud.DecryptString("PP" + new string('0', 16) + "12345678002", ref clear));
    }
}
