/*
 * Opens the reservation dialog on one reservation. reservationhost asks pcloud for the signed-in
 * owner's shows, then for the reservations matching the id, and waits on OnSuccess after each
 * request. It then hands the parsed reservation to reserveprops and activates it.
 * scenes.reservation builds reserveprops with its canvas, items list and inactive row model, the
 * e-tickets panel and the host, wires them all and makes the host main. OK and cancel write their
 * name to result.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// the reservation list's part: loads the owner's shows and one reservation, then opens the dialog on it
public class reservationhost : MonoBehaviour
{
    public pcloud cloud;
    public reserveprops RP;
    public ticketref ticket;
    public string result = "";

    // the rows of the dialog as shown
    public reseveitemref[] rows => RP.container.GetComponentsInChildren<reseveitemref>();

    public void open(int id)
    {
        StartCoroutine(doopen(id));
    }

    IEnumerator doopen(int id)
    {
        string answer = null;
        pcloud._OnSuccess h = s => answer = s;
        cloud.OnSuccess += h;
        cloud.getshows(login.loginowner);
        // One handler serves both requests; answer is reset to null before the second request, so
        // the second wait cannot pass on the first answer.
        yield return new WaitUntil(() => answer != null);
        cloud.parseshows(answer);
        answer = null;
        cloud.getreserves2("id=" + id.ToString(), login.loginowner);
        yield return new WaitUntil(() => answer != null);
        cloud.OnSuccess -= h;
        cloud.parsereserves(answer);
        RP.thereserve = cloud.p_reserves[cloud.getreserveposfromid(id)];
        RP.canmodify = true;
        RP.gameObject.SetActive(true);
        yield return null;
    }
}

public static partial class scenes
{
    // the reservation dialog: reserveprops with its rows, the e-tickets panel beside it, a ticket row
    public static scene reservation()
    {
        scene s = new scene();
        reserveprops rp = s.add<reserveprops>("reserveprops");
        rp.gameObject.SetActive(false);
        scanetickets se = s.add<scanetickets>("scanetickets");
        se.gameObject.SetActive(false);
        // The e-tickets panel shares the scene's one wait panel.
        se.waitpanel = s.cloud.waitpanel;
        se.scaneticketgameobject = se.gameObject;
        rp.scaneticketobj = se.gameObject;
        rp.cs = s.add<Canvas>("cs", rp.gameObject).gameObject.AddComponent<CanvasScaler>();
        rp.cs.GetComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
        rp.ril = s.add<reserveitemslist>("ril", rp.gameObject);
        // The row model is wired and hidden before ril takes it; wire(rp) then keeps cs, ril and
        // scaneticketobj as they are set here.
        GameObject model = s.obj("itemmodel", rp.ril.gameObject);
        s.wire(model.AddComponent<reseveitemref>(), model);
        model.SetActive(false);
        rp.ril.itemmodel = model;
        s.wire(rp, rp.gameObject);
        s.wire(rp.ril, rp.ril.gameObject);
        s.wire(se, se.gameObject);
        reservationhost h = s.add<reservationhost>("host");
        s.wire(h, h.gameObject);
        rp.OnOk += () => h.result = "OnOk";
        rp.OnCancel += () => h.result = "OnCancel";
        s.main = h;
        return s;
    }
}
