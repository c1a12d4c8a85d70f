using UnityEngine;
using UnityEngine.UI;

// the VAT screen's part that holds the list: shows the rates, keeps what OnTvasChange hands it
public class tvasowner : MonoBehaviour
{
    public tvaslist list;
    public string tvas = "5.5;20";
    public string changed = "";

    public tvaitemref[] rows => list.itemsparent.GetComponentsInChildren<tvaitemref>();

    void Start()
    {
        list.OnTvasChange += v => changed = v;
        list.publishtvas(tvas);
    }
}

public static partial class scenes
{
    // the VAT list: tvaslist, its inactive row model (tvaitemref), the rows' parent
    public static scene tvas()
    {
        scene s = new scene();
        tvaslist l = s.add<tvaslist>("tvaslist");
        l.candelete = true;
        l.itemmodel = s.obj("itemmodel", l.gameObject);
        l.itemmodel.SetActive(false);
        l.contentrc = s.obj("contentrc", l.gameObject).GetComponent<RectTransform>();
        s.wire(l, l.gameObject);
        s.wire(l.itemmodel.AddComponent<tvaitemref>(), l.itemmodel);
        tvasowner o = s.add<tvasowner>("tvasowner");
        o.list = l;
        s.main = o;
        return s;
    }
}
