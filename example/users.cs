/*
 * Builds the users scene on one 1280×720 canvas. It holds mainpeople, with its rows' parent and an
 * inactive row model, and the inactive userprops dialog, which shares the canvas's scaler. wire
 * fills the other fields, and mainpeople becomes main.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class scenes
{
    // the users scene: the list (mainpeople, one userlistref row a user) and the user dialog (userprops), on one canvas
    public static scene users()
    {
        scene s = new scene();
        GameObject canvas = s.obj("canvas");
        canvas.AddComponent<Canvas>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1280, 720);
        mainpeople m = s.add<mainpeople>("users", canvas);
        GameObject userprop = s.obj("userprop", canvas);
        userprop.SetActive(false);
        userprops up = userprop.AddComponent<userprops>();
        up.cs = canvas.AddComponent<CanvasScaler>();
        up.users = m.gameObject;
        up.userprop = userprop;
        up.propsobj = s.obj("propsobj", userprop);
        // Unset fields of userprops get new objects under propsobj.
        s.wire(up, up.propsobj);
        m.itemsparent = s.obj("itemsparent", m.gameObject);
        m.contentrc = (RectTransform)m.itemsparent.transform;
        m.itemmodel = s.obj("itemmodel", m.gameObject);
        m.itemmodel.SetActive(false);
        s.wire(m.itemmodel.AddComponent<userlistref>(), m.itemmodel);
        s.wire(m, m.gameObject);
        s.main = m;
        return s;
    }
}
