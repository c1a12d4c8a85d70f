using System;
using UnityEngine;

public class reserveitemslist : MonoBehaviour
{
    public bool thiscreation;

    public void refresh()
    {
        throw new NotImplementedException();
    }

    public void settypes(string types)
    {
        throw new NotImplementedException();
    }

    public string gettypes()
    {
        throw new NotImplementedException();
    }

    public string getprinted()
    {
        throw new NotImplementedException();
    }
}
