using System;
using System.Collections.Generic;
using UnityEngine;

public class reservelist : MonoBehaviour
{
    public static string getcapacity(pcloud cloud, int showid)
    {
        throw new NotImplementedException();
    }

    public static string toplacestr(pcloud cloud, int showid, string types, ref List<uint> nbs, ref List<double> amountsht, ref List<double> amountsttc, ref List<uint> nbpertarif, string printed, string refunded, bool norefunded, bool onlyprinted, bool onlyrefunded, bool onlyplace)
    {
        throw new NotImplementedException();
    }
}
