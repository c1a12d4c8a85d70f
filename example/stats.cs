/*
 * Builds the statistics scene around a stats2 script that is wired first, because its type
 * dropdown exists only after wire. The dropdown then gets the report types, with the prompt first.
 * stats2 becomes main.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public static partial class scenes
{
    // the statistics scene: stats2, its filters, the report types, the results
    public static scene stats()
    {
        scene s = new scene();
        stats2 m = s.add<stats2>("stats2");
        s.wire(m, m.gameObject);
        m.type.options = new[] { "Choisir un type de rapport", "Billetterie par spectacle", "Moyens de paiement", "Journal des transactions", "Equipiers par spectacle",
            "Partage 50% (places)", "Partage 50% (places) et totaux", "Ventes par jour", "Heures et cachets des équipiers", "Contrats des équipiers",
            "Totaux TTC et droits d'auteur", "Totaux HT/2 et ASTP/CNV", "Totaux (places)", "Totaux spectacles avec cachet", "Totaux spectacles sans cachet" }
            .Select(t => new TMP_Dropdown.OptionData(t)).ToList();
        s.main = m;
        return s;
    }
}
