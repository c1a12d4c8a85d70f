/*
 * Drives the panel for editing a reservation. OnEnable copies the held reservation into the input
 * fields and item list; Update keeps the two-column layout, the OK button and the running total
 * current every frame; ondook writes the edits back, hides the panel and raises OnOk. Start fills
 * a dropdown with upcoming shows, and ddindexs maps each option to its show for moveres. Scanned
 * e-tickets are matched to item rows by price and type. Each match raises a row's count and stores
 * the row index on the ticket, so oncancel can undo exactly those increments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using static pcloud;
using static UnityEngine.UI.Dropdown;


public class reserveprops : MonoBehaviour
{
	/// <summary>
	/// When false, OnEnable shows masklist and hides the print and scan buttons, and Update keeps
	/// the OK button hidden.
	/// </summary>
	public bool canmodify;

	public p_reserve thereserve = new p_reserve();

	public reserveitemslist ril;

	public bool thisiscreation;

	public InputField firstname;
	public InputField lastname;
	public InputField email;
	public InputField phone;
	public InputField comment;

	public GameObject masklist;
	public GameObject okbutton;

	public GameObject printbutton;
	public GameObject scaneticketsbutton;

	public scanetickets scanetickets;

	public pcloud cloud;
	/// <summary>
	/// Runs parallel to the show options, not counting the placeholder: entry k holds the
	/// cloud.p_shows index behind option k+1.
	/// </summary>
	List<int> ddindexs;

	public TMP_Dropdown showdd;

	public GameObject container;

	public TMP_Text totalinfos;

	public RectTransform rtname;
	public RectTransform rtemail;
	public RectTransform rtfirstname;
	public RectTransform rtfirstnametxt;
	public RectTransform rtphone;
	public RectTransform rtphonetxt;

	public CanvasScaler cs;

	public thezoom tz;

	public Vector2 cse;

	public bool pleaseprintandpay = false;

	public GameObject scaneticketobj;

	void OnEnable()
	{
		masklist.SetActive(!canmodify);
		scaneticketsbutton.SetActive(canmodify && (thereserve.id!=-1));
		printbutton.SetActive(canmodify);

		ril.thiscreation = thisiscreation;

		firstname.text = thereserve.firstname;
		lastname.text = thereserve.lastname;

		// The list is refreshed before the stored types are applied to it, and moveres repeats the
		// same pair.
		ril.refresh();
		ril.settypes(thereserve.types);

		email.text = thereserve.email;
		phone.text = thereserve.phone;
		comment.text = thereserve.comment;
	}

	void sortdd()
	{
		// Bubble sort by date that starts over after every swap. Option texts and ddindexs entries
		// move together, so the mapping stays aligned. Dates come from the first two
		// space-separated tokens, which match the fr-FR dd/MM/yyyy HH:mm:ss text written by Start.
		// A pair where either text has fewer tokens is never swapped.
		bool swapped = true;
		while (swapped)
		{
			swapped = false;
			for (int i = 0; i < showdd.options.Count - 1; i++)
			{
				// Récupération des deux éléments adjacents
				TMP_Dropdown.OptionData a = showdd.options[i];
				TMP_Dropdown.OptionData b = showdd.options[i + 1];

				// Extraction des chaînes de caractères correspondant aux dates
				string dateStrA = a.text;
				string dateStrB = b.text;

				string[] tksa = dateStrA.Split(' ');
				string[] tksb = dateStrB.Split(' ');

				if (tksa.Length >= 2 && tksb.Length >= 2)
				{
					DateTime dateA = DateTime.ParseExact(tksa[0] + " " + tksa[1], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
					DateTime dateB = DateTime.ParseExact(tksb[0] + " " + tksb[1], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

					// Comparaison des dates et échange si nécessaire
					if (dateA > dateB)
					{
						// Échange des éléments et des index correspondants
						showdd.options[i].text = dateStrB;
						showdd.options[i + 1].text = dateStrA;
						int temp = ddindexs[i];
						ddindexs[i] = ddindexs[i + 1];
						ddindexs[i + 1] = temp;
						swapped = true;
						break;
					}
				}

			}
		}
	}

	// Start is called before the first frame update
	void Start()
	{
		cse.x = cs.referenceResolution.x;
		cse.y = cs.referenceResolution.y;
		ddindexs = new List<int>();
		showdd.options = new List<TMP_Dropdown.OptionData>();
		DateTime now = DateTime.Now;
		for (int i = 0; i < cloud.p_shows.Count; i++)
		{
			// Only shows at or after the current local time are offered.
			if (cloud.p_shows[i].dt >= now)
			{
				TMP_Dropdown.OptionData op = new TMP_Dropdown.OptionData(cloud.p_shows[i].dt.ToString(new CultureInfo("fr-FR")) + " " + cloud.p_shows[i].showname);
				showdd.options.Add(op);
				ddindexs.Add(i);
			}
		}
		sortdd();
		TMP_Dropdown.OptionData op2 = new TMP_Dropdown.OptionData("Déplacer cette réservation vers un autre spectacle...");
		// The placeholder is inserted after sorting, so it stays at index 0 and ddindexs is offset
		// by one. For example, future shows at p_shows 5 and 3, with 5 earlier, give options
		// [placeholder, 5, 3] and ddindexs [5, 3].
		showdd.options.Insert(0, op2);
		showdd.captionText.text = "Déplacer cette réservation vers un autre spectacle...";
		showdd.value = 0;
	}

	// Update is called once per frame
	void Update()
	{

		okbutton.SetActive(canmodify && (scanetickets.etickets.Count==0));

		// Both branches split the fields at half the canvas width. With extents 1080 wide, name
		// and email get a right value of 550, and the first-name and phone fields get a left value
		// of 540. Landscape stores half the width in cse but keeps the full width as the reference
		// resolution.
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			cse = tz.getcanvasextents(cs.gameObject.GetComponent<Canvas>());
			cs.referenceResolution = cse;
			rtname.SetRight(cse.x / 2 + 10);
			rtemail.SetRight(cse.x / 2 + 10);
			rtfirstname.SetLeft(cse.x / 2);
			rtfirstnametxt.SetLeft(cse.x / 2);
			rtphone.SetLeft(cse.x / 2);
			rtphonetxt.SetLeft(cse.x / 2);
		}
		else
		{
			Vector2 extents = tz.getcanvasextents(cs.gameObject.GetComponent<Canvas>());
			cse = new Vector2(extents.x / 2, extents.y);
			cs.referenceResolution = new Vector2(cse.x * 2, cse.y);
			rtname.SetRight((cse.x * 2) / 2 + 10);
			rtemail.SetRight((cse.x * 2) / 2 + 10);
			rtfirstname.SetLeft((cse.x * 2) / 2);
			rtfirstnametxt.SetLeft((cse.x * 2) / 2);
			rtphone.SetLeft((cse.x*2) / 2);
			rtphonetxt.SetLeft((cse.x*2) / 2);
		}


		utility.managetab(gameObject);



		double sum = 0;

		uint numberofitems = 0;

		// Only active rows count, and a count that fails to parse adds 0. A row priced 12.5 with
		// count 3 adds 37.5 to the sum and 3 to the item count.
		reseveitemref[] rirs = container.GetComponentsInChildren<reseveitemref>();
		for (int i = 0; i < rirs.Length; i++)
		{
			if (rirs[i].gameObject.activeSelf)
			{
				uint count = 0;
				uint.TryParse(rirs[i].ifnumber.text, out count);
				numberofitems += count;
				sum += rirs[i].price * count;
			}
		}



		totalinfos.text = "Contenu: " + sum.ToString() + "€" + " (" + numberofitems.ToString() + " éléments)";
	}

	public delegate void _OnOk();
	public event _OnOk OnOk;

	public delegate void _OnCancel();
	public event _OnCancel OnCancel;

	public void onokprintandpay()
	{
		// The flag is set before ondook, so it is already in place when OnOk fires.
		pleaseprintandpay = true;
		ondook();
	}

	public void onok()
	{
		pleaseprintandpay = false;
		ondook();
	}

	public void ondook()
	{
		// ici: il faut sauver les valeurs éditables
		// (pour ne pas écraser les "non éditables" s'il y en a).
		thereserve.firstname = firstname.text;
		thereserve.lastname = lastname.text;
		thereserve.types = ril.gettypes();
		thereserve.printed = ril.getprinted();
		thereserve.email = email.text;
		thereserve.phone = phone.text;
		thereserve.comment = comment.text;

		gameObject.SetActive(false);
		if (OnOk != null)
		{
			OnOk();
		}
	}

	public void oncancel()
	{
		{
			int i;
			// on decremente les contenus scannés
			reseveitemref[] rirs = container.GetComponentsInChildren<reseveitemref>();
			for (i = 0; i < scanetickets.etickets.Count; i++)
			{
				if (scanetickets.etickets[i].reserveplacepropspos != -1)
				{
					rirs[scanetickets.etickets[i].reserveplacepropspos].ondec();
				}
			}
			for (i = 0; i < scanetickets.etickets.Count; i++)
			{
				if (scanetickets.etickets[i].repasprice > 0)
				{
					if (scanetickets.etickets[i].reserverepaspropspos != -1)
					{
						rirs[scanetickets.etickets[i].reserverepaspropspos].ondec();
					}
				}
			}
			for (i = 0; i < scanetickets.etickets.Count; i++)
			{
				if (scanetickets.etickets[i].boissonprice > 0)
				{
					if (scanetickets.etickets[i].reserveboissonpropspos != -1)
					{
						rirs[scanetickets.etickets[i].reserveboissonpropspos].ondec();
					}
				}
			}
		}
		scanetickets.onclean();
		gameObject.SetActive(false);
		if (OnCancel != null)
		{
			OnCancel();
		}
	}

	public void moveres()
	{
		// Value 0 is the placeholder and does nothing. Other values map through ddindexs at value
		// - 1.
		if (showdd.value > 0)
		{
			thereserve.showid = cloud.p_shows[ddindexs[showdd.value - 1]].id;
			ril.refresh();
			ril.settypes(thereserve.types);
		}
	}

	public void onscanetickets()
	{
		scanetickets.currentshowid = thereserve.showid;
		scanetickets.currentreservationid = thereserve.id;
		scaneticketobj.SetActive(true);
	}

	public void onvalidtescannedetickets()
	{
		int i;

		reseveitemref[] rirs = container.GetComponentsInChildren<reseveitemref>();
		// Each ticket is checked for place (tickettype 0), meal (1) and drink (2). Where no row is
		// recorded yet, the ticket is matched to the first row of that type whose price equals its
		// own exactly; that row is incremented and its index is stored back into the list. Tickets
		// with a recorded row are skipped, so running this again does not count them twice. An
		// unmatched ticket keeps -1, which oncancel ignores.
		for (i = 0; i < scanetickets.etickets.Count; i++)
		{
			if (scanetickets.etickets[i].reserveplacepropspos == -1)
			{
				for (int j = 0; j < rirs.Length; j++)
				{
					if (rirs[j].price == scanetickets.etickets[i].placeprice && rirs[j].tickettype==0)
					{
						rirs[j].oninc();
						scanetickets.oneeticket e = scanetickets.etickets[i];
						e.reserveplacepropspos = j;
						scanetickets.etickets[i] = e;
						break;
					}
				}
			}

			if (scanetickets.etickets[i].repasprice>0)
			{
				if (scanetickets.etickets[i].reserverepaspropspos == -1)
				{
					for (int j = 0; j < rirs.Length; j++)
					{
						if (rirs[j].price == scanetickets.etickets[i].repasprice && rirs[j].tickettype==1)
						{
							rirs[j].oninc();
							scanetickets.oneeticket e = scanetickets.etickets[i];
							e.reserverepaspropspos = j;
							scanetickets.etickets[i] = e;
							break;
						}
					}
				}
			}

			if (scanetickets.etickets[i].boissonprice > 0)
			{
				if (scanetickets.etickets[i].reserveboissonpropspos == -1)
				{
					for (int j = 0; j < rirs.Length; j++)
					{
						if (rirs[j].price == scanetickets.etickets[i].boissonprice && rirs[j].tickettype==2)
						{
							rirs[j].oninc();
							scanetickets.oneeticket e = scanetickets.etickets[i];
							e.reserveboissonpropspos = j;
							scanetickets.etickets[i] = e;
							break;
						}
					}
				}
			}

		}
	}

}
