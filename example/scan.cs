using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class scenes
{
    // the door scanning scene: mainscan, the owners dropdown, the external scanner field
    public static scene scan()
    {
        scene s = new scene();
        mainscan m = s.add<mainscan>("mainscan");
        Dropdown owners = s.add<Dropdown>("ddownerslist", m.gameObject);
        owners.options = pcloud.p_owners.Select(o => new Dropdown.OptionData(o.name)).ToList();
        m.ddownerslist = owners.gameObject;
        s.wire(m, m.gameObject);
        s.main = m;
        return s;
    }
}
