/*
 * Every frame, this ticket row's printed, refunded and scanned flags decide which status labels
 * show, the background color and whether its selection toggle can be used.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ticketref : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        


    }

    // Update is called once per frame
    void Update()
    {
        printedtxt.SetActive(printed);
        refundedtxt.SetActive(refunded);
        scannedtxt.SetActive(scanned);
        background.color = printed ? new Color(.3529f, .6196f, .9725f) : new Color(.9f, .9f, .9f);

        // A printed ticket cannot be selected, and any selection it had is cleared on each frame
        // while it stays printed.
        selected.interactable = !printed;
        if (printed)
            selected.isOn = false;
    }

    public Toggle selected;
    public Toggle selectedafterprint;
    public TMP_Text num;
    public TMP_Text infos;
    public Image background;    
    public double price;
    public double ttva;
    public string typename;
    public bool printed;
    public bool refunded;
    public bool scanned;

    public GameObject printedtxt;
    public GameObject refundedtxt;
    public GameObject scannedtxt;
    public TMP_Text ticketserialnumber;
}
