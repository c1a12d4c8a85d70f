/*
 * A message box: errbox and okbox set the title and text, set dlgresult to -1 and show the panel.
 * onok hides the panel and sets dlgresult to 1, so callers poll dlgresult.
 */
using UnityEngine;
using TMPro;

public class dlgbox : MonoBehaviour
{
    public GameObject panel;
    public TMP_Text title;
    public TMP_Text message;

    // -1 while a box waits for its click
    public int dlgresult = 0;

    public void errbox(string s)
    {
        show("Erreur", s);
    }

    public void okbox(string s)
    {
        show("Information", s);
    }

    void show(string t, string s)
    {
        title.text = t;
        message.text = s;
        dlgresult = -1;
        panel.SetActive(true);
    }

    public void onok()
    {
        panel.SetActive(false);
        dlgresult = 1;
    }
}
