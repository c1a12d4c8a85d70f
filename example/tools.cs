using System.Linq;
using TMPro;
using UnityEngine;

public static partial class scenes
{
    // the checks scene: tools, the kind of check, the results, the start and stop buttons
    public static scene tools()
    {
        scene s = new scene();
        tools m = s.add<tools>("tools");
        s.wire(m, m.gameObject);
        m.type.options = new[] { "Intégrité du journal des transactions", "Doublons de réservations", "Références aux tarifs", "Doublons de spectacles" }
            .Select(t => new TMP_Dropdown.OptionData(t)).ToList();
        m.stopbutton.SetActive(false);
        s.main = m;
        return s;
    }
}
