using System;
using UnityEngine;

public class mainpeople : MonoBehaviour
{
    public void edit(int pos)
    {
        throw new NotImplementedException();
    }

    public void clone(int pos)
    {
        throw new NotImplementedException();
    }

    public void delete(int pos)
    {
        throw new NotImplementedException();
    }
}
