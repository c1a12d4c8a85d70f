/*
 * Three scene tests driven through s.exec strings: editing the VAT list, the Tab focus order in
 * the user properties, and a reservation ticket row together with the wait panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class parts
{
    [Fact]
    public void tvas_add_change_delete()
    {
        scene s = scene.open("tvas", 1, db.owner(800));
        tvasowner o = (tvasowner)s.main;
        s.exec("list.onadd()");
        s.exec("rows[2].ifatva.text = 7");
        s.exec("rows[2].onvalchange()");
        // The added row is third, so setting it to 7 publishes "5.5;20;7".
        Assert.Equal("5.5;20;7", o.changed);
        o.changed = "";
        s.exec("rows[1].onvalchange()");
        // Row 1 still holds 20, so the test expects nothing to be published.
        Assert.Equal("", o.changed);
        s.exec("rows[0].ondelete()");
        Assert.Equal("20;7", s.exec("list.saves"));
        Assert.Equal(new[] { "20", "7" }, o.rows.Select(r => r.ifatva.text));
        s.exec("rows[1].ondelete()");
        Assert.Equal("20", s.exec("list.saves"));
        // One row is left: 1 × 40 = 40.
        Assert.Equal(40, o.list.contentrc.sizeDelta.y);
    }

    [Fact]
    public void tab_next_field_last_to_first()
    {
        db.sql("INSERT INTO users(owner,firstname,lastname) VALUES(" + db.owner(802) + ",'Ana','Roux')");
        scene s = scene.open("users", 1, 802);
        s.exec("edit(0)");
        s.exec("up.lastname.Select()");
        s.exec("key Tab");
        // Tab from the last name moves back to the first name, then on to email; from the status
        // field it wraps to the last name.
        Assert.Equal("True False", s.exec("up.firstname.isFocused") + " " + s.exec("up.lastname.isFocused"));
        s.exec("key Tab");
        Assert.Equal("True", s.exec("up.email.isFocused"));
        s.exec("up.status.ifstatus.Select()");
        s.exec("key Tab");
        Assert.Equal("True", s.exec("up.lastname.isFocused"));
    }

    [Fact]
    public void version_waiticon_ticketrow()
    {
        scene s = scene.open("reservation", 1, db.owner(801));
        s.exec("ticket.printed = true");
        s.exec("ticket.scanned = true");
        s.exec("ticket.selected.isOn = true");
        System.Func<string> state = () => string.Join(" ", new[] { "printedtxt.activeSelf", "refundedtxt.activeSelf", "scannedtxt.activeSelf", "selected.interactable", "selected.isOn" }.Select(p => s.exec("ticket." + p)));
        // A printed and scanned ticket cannot be selected, and its tick is cleared.
        Assert.Equal("True False True False False", state());
        Color blue = ((reservationhost)s.main).ticket.background.color;
        s.exec("ticket.printed = false");
        s.exec("ticket.scanned = false");
        s.exec("ticket.refunded = true");
        s.exec("ticket.selected.isOn = true");
        // A ticket that is only refunded can be selected again.
        Assert.Equal("False True False True True", state());
        Assert.NotEqual(blue, ((reservationhost)s.main).ticket.background.color);
        s.cloud.waitpanel.SetActive(true);
        for (int i = 0; i < 3; i++)
            Engine.Frame();
        Assert.Equal("Paradise 1.0.0", s.cloud.waitpanel.GetComponentInChildren<Text>().text);
        // After three frames the panel shows the version text and its icon stands at 357 degrees.
        Assert.Equal(357, s.cloud.waitpanel.GetComponentInChildren<rotatewaiticon>().transform.eulerAngles.z);
    }
}
