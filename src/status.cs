/*
 * Mirrors a status text in an input field: refresh writes it and getui reads it back.
 */
using UnityEngine;
using UnityEngine.UI;

public class status : MonoBehaviour
{
    public InputField ifstatus;

    public void refresh(string s)
    {
        ifstatus.text = s;
    }

    public string getui()
    {
        return ifstatus.text;
    }
}
