using UnityEngine;

using TMPro;
using UnityEngine.UI;

/// <summary>
/// One editable row of a tvaslist. Edits and deletes are passed back by row position.
/// </summary>
public class tvaitemref : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
       
    }

    /// <summary>
    /// Index of this row in tvaslist.saves. publishtvas reassigns it on every rebuild.
    /// </summary>
    public int pos;

    public InputField ifatva;
    public GameObject deletebutton;
    public tvaslist tl;

    public void ondelete()
    {
        tl.delete(pos);
    }

    public void onvalchange()
    {
        tl.valchange(pos, ifatva.text);
    }
}
