using System;
using UnityEngine;

public class status : MonoBehaviour
{
    public void refresh(string s)
    {
        throw new NotImplementedException();
    }

    public string getui()
    {
        throw new NotImplementedException();
    }
}
