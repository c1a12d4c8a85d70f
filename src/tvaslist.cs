/*
 * Keeps a list of entries as one semicolon-separated string in saves and mirrors it as one
 * instantiated row per entry under itemsparent. Rows call valchange and delete with their
 * position. Every edit rewrites saves and rebuilds all rows through publishtvas, so row positions
 * always match indexes in the string.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class tvaslist : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;

    public string saves;
    public bool candelete;

    /// <summary>
    /// Raised only from valchange, when the string actually changes; onadd and delete do not raise
    /// it.
    /// </summary>
    public delegate void _OnTvasChange(string tvas);
    public event _OnTvasChange OnTvasChange;

    public void valchange(int pos, string v)
    {
        string[] s= saves.Split(';');
        if (s.Length > pos)
        {
            List<string> li = s.ToList();
            // Replaces only the text before the first ':' and keeps the rest. Example: "20:abc"
            // edited to "10" gives li[0] = "10" + ":abc" = "10:abc", and an entry without ':' is
            // replaced whole.
            li[pos] = v + li[pos].Substring(li[pos].Split(':')[0].Length);
            string s2 = string.Join(';', li);
            if (saves != s2)
            {
                saves = s2;
                publishtvas(saves);
                if (OnTvasChange != null)
                    OnTvasChange(saves);
            }
                
        }
    }

    public void onadd()
    {
        // New entries start as "0"; an empty string gets no leading separator.
        if (saves == "") saves = "0"; else saves += ";0";
        publishtvas(saves);
    }

    public void delete(int pos)
    {
        string[] s= saves.Split(';');
        if (s.Length > pos)
        {
            List<string> li = s.ToList();
            li.RemoveAt(pos);
            saves=string.Join(';',li);
            publishtvas(saves);
        }
    }

    public void publishtvas(string s)
    {
        saves = s;
        int i = itemsparent.transform.childCount-1;
        for (; i >= 0; i--)
        {
            GameObject.Destroy(itemsparent.transform.GetChild(i).gameObject);
        }
        // An empty string leaves no rows, and the content height is not updated.
        if (s == "") return;

        string[] tvas = s.Split(';');

        for (int p=0;p<tvas.Length;p++)
        {
            string[] fields = tvas[p].Split(':');
            GameObject g = Instantiate(itemmodel, itemsparent.transform);
            g.SetActive(true);
            tvaitemref t = g.GetComponentInChildren<tvaitemref>();
            t.pos = p;
            t.ifatva.text = fields[0];
            t.ifatva.interactable = candelete;
            t.deletebutton.SetActive(candelete);
            
        }

        // Each row is given 40 units of content height, so the scroll area grows with the entry
        // count.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, tvas.Length * 40);
    }

}
