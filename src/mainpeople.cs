/*
 * Lists the owner's users and drives their creation, copy, edit and deletion through pcloud's
 * shared channel 1. refresh subscribes one-shot handlers and calls getusers; when the answer
 * arrives, it parses the rows and rebuilds one list row per user. edit and clone open the
 * userprops panel on a user. The panel's OnOk sends adduser or updateuser, and delete sends
 * deleteuser. Each write that was sent waits for its own answer and then calls refresh, so the
 * list is reloaded from the server after every change.
 */
using Newtonsoft.Json;
using UnityEngine;

public class mainpeople : MonoBehaviour
{
    public pcloud cloud;
    public userprops up;
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;

    // Start is called before the first frame update
    void Start()
    {
        up.OnOk += onok;
        refresh();
    }

    public void refresh()
    {
        // The handlers are subscribed before the call. A -1 result means the channel was busy and
        // nothing was sent, so they are removed again; otherwise they would take the next
        // request's answer.
        cloud.OnSuccess += ongetuserssuccess;
        cloud.OnError += ongetuserserror;
        if (cloud.getusers(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetuserssuccess;
            cloud.OnError -= ongetuserserror;
        }
    }

    void ongetuserserror(string s)
    {
        // Every channel-1 subscriber hears each answer, so both handlers leave on whichever answer
        // comes first.
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
    }

    void ongetuserssuccess(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
        cloud.parseusers(s);
        publishusers();
    }

    void publishusers()
    {
        int i = itemsparent.transform.childCount - 1;
        for (; i >= 0; i--)
        {
            GameObject.Destroy(itemsparent.transform.GetChild(i).gameObject);
        }

        for (int p = 0; p < cloud.p_users.Count; p++)
        {
            pcloud.p_user u = cloud.p_users[p];
            GameObject g = Instantiate(itemmodel, itemsparent.transform);
            g.SetActive(true);
            userlistref r = g.GetComponentInChildren<userlistref>();
            r.firstname.text = u.firstname;
            r.lastname.text = u.lastname;
            r.infos.text = u.email + " " + u.phone;
            // pos is the index into cloud.p_users that edit, clone and delete take.
            r.pos = p;
            r.mp = this;
        }

        // Each row is 40 units high: 3 users give a content height of 120.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, cloud.p_users.Count * 40);
    }

    // theuser must be there before userprops.OnEnable fills the fields
    void openprops(pcloud.p_user u, bool creation)
    {
        up.theuser = u;
        up.thisiscreation = creation;
        up.users.SetActive(false);
        up.userprop.SetActive(true);
    }

    public void edit(int pos)
    {
        openprops(cloud.p_users[pos], false);
    }

    public void clone(int pos)
    {
        // The JSON round trip gives a separate copy, so editing it leaves the listed user
        // unchanged; its copied id is not sent by adduser.
        openprops(JsonConvert.DeserializeObject<pcloud.p_user>(JsonConvert.SerializeObject(cloud.p_users[pos])), true);
    }

    void onok()
    {
        if (up.thisiscreation)
            changing(cloud.adduser(login.loginowner, up.theuser));
        else
            changing(cloud.updateuser(login.loginowner, up.theuser));
    }

    // the answer comes in a later frame: waits for it unless the channel was busy
    void changing(int r)
    {
        if (r < 0)
            return;
        cloud.OnSuccess += onchangesuccess;
        cloud.OnError += onchangeerror;
    }

    void onchangeerror(string s)
    {
        cloud.OnSuccess -= onchangesuccess;
        cloud.OnError -= onchangeerror;
        up.dlg.errbox("Echec " + s);
    }

    void onchangesuccess(string s)
    {
        cloud.OnSuccess -= onchangesuccess;
        cloud.OnError -= onchangeerror;
        refresh();
    }

    public void delete(int pos)
    {
        changing(cloud.deleteuser(login.loginowner, cloud.p_users[pos].id));
    }
}
