/*
 * Item row that holds a price and a ticket type, keeps its count between 0 and maxnumber, and
 * shows price times count as its total.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class reseveitemref : MonoBehaviour
{

	public InputField ifnumber;

	public TMP_Text name;
	public TMP_Text total;

	public Image background;

	/// <summary>
	/// Start resets this to 99, overriding any other value set.
	/// </summary>
	public uint maxnumber = 99;

	public double price;

	public int type;

	public int tickettype;

	// Start is called before the first frame update
	void Start()
	{
		maxnumber = 99;
	}

	public void oninc()
	{
		uint i = 0;
		uint.TryParse(ifnumber.text, out i);
		if (i<maxnumber)
		{
			i = i+1;
			ifnumber.text = i.ToString();
		}
	}

	public void ondec()
	{
		uint i = 0;
		uint.TryParse(ifnumber.text, out i);
		if (i>0)
		{
			i = i - 1;
			ifnumber.text = i.ToString();
		}
	}

	public void onnumberchange()
	{


		uint i = 0;
		uint.TryParse(ifnumber.text, out i);
		// Counts at or above the cap are clamped. With price 4.5 and 120 typed, the field shows 99
		// and the total 445.5€.
		if (i>=maxnumber)
		{
			ifnumber.text = maxnumber.ToString();
			total.text = (price * maxnumber).ToString()+"€";
		}
		else
		{
			total.text = (price * i).ToString()+"€";
		}
	}

	// Update is called once per frame
	void Update()
	{

	}
}
