/*
 * Checks prepaid e-ticket codes against a remote table and collects the accepted ones in an
 * on-screen list. Codes come either from the camera QR decoder or from a text field filled by an
 * external scanner. coderead filters repeats and normalizes each code, then getacode2 parses its
 * fixed-width fields and calls geteticketstatus, which runs a blocking HTTP query through
 * sqlquerysync2 and reads the shared answer field. Validation runs the dovalidate coroutine, which
 * adds any missing matching tariff to the current show through RP.cloud. Update polls flags and
 * TickCount deadlines to run deferred work, and RP.cloud callbacks are attached before each
 * request and detached in both handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Security.Cryptography;
using TMPro;
using System.Globalization;


public class scanetickets : MonoBehaviour {

    /// <summary>
    /// One accepted ticket: the fields parsed from its code, the split status column of its
    /// database row, and the place, meal and drink shares that dovalidate fills in. Because it is a
    /// struct, a list entry must be copied out, changed and stored back.
    /// </summary>
    public struct oneeticket {
        /// <summary>
        /// Row id in eticketsnew, parsed from the 8 digits at offset 38. Together with rang it
        /// identifies a ticket for the duplicate check.
        /// </summary>
        public uint sn;
        public double price;
        public double placeprice;
        public double repasprice;
        public double boissonprice;
        /// <summary>
        /// 1-based position of this ticket in its row's status list. The code subtracts 1 before
        /// indexing status.
        /// </summary>
        public uint rang;
        public string formule;
        public string type;
        public bool overdate;
        /// <summary>
        /// True when bit 1 of this ticket's status flags is set.
        /// </summary>
        public bool payd;
        /// <summary>
        /// Issue date and time taken from the code. refreshresults flags the ticket when it is more
        /// than 731 days old.
        /// </summary>
        public System.DateTime dt;
        /// <summary>
        /// These three are set to -1 by getacode2 and are not changed elsewhere in this class.
        /// </summary>
        public int reserveplacepropspos;
        public int reserverepaspropspos;
        public int reserveboissonpropspos;

        /// <summary>
        /// Every entry of the row's status column, split on ';'. Each entry starts with numeric
        /// flags followed by ':'. Arrays are references, so marketicketasused's change to an entry
        /// is visible through the list entry too.
        /// </summary>
        public string[] status;
    }
    /// <summary>
    /// Tickets accepted in this session. onclean replaces the list with a new empty one.
    /// </summary>
    public List<oneeticket> etickets = new List<oneeticket>();

	public QRDecodeTest qdt;
    public GameObject ddownerslist;
    public int saveowner;
    public int currentreservationid;
    public dlgbox dlg;
    /// <summary>
    /// Reservation id and ticket position that onscanok reads to show the matching tariff.
    /// </summary>
    uint resid;
    uint rang;

    /// <summary>
    /// Last code read and its TickCount, used to ignore the same camera code repeated within 2000
    /// ms.
    /// </summary>
    string lastcode;
    int lasttime;
    public Toggle scanallticketforreservation;
    public GameObject validatebutton, cleanbutton;
    /// <summary>
    /// 1 while dovalidate runs, 0 on success, negative on failure; the failure message goes in
    /// validateresstr.
    /// </summary>
    int validateres;
    string validateresstr;

    /// <summary>
    /// Set to -1 by onaddticketerror and 1 by onaddticketsuccess; numticket holds the number
    /// returned on success.
    /// </summary>
    int numticketadded;
    int numticket;
    int updateshowret;
    /// <summary>
    /// geteticketstatus writes statusresult and statusrang; answer holds the last reply from
    /// sqlquerysync2 with an OK*, ERR* or NOK prefix.
    /// </summary>
    int statusresult;
    int statusrang;
    string answer;

    string endpoint;
    /// <summary>
    /// Deferred actions that Update runs once TickCount passes the matching deadline: restarting
    /// the decoder, and setting the torch to settorchstat.
    /// </summary>
    bool pleaseplay;
    int pleaseplaytime;
    bool pleasesettorch;
    int pleasesettorchtime;
    bool settorchstat;

    public AudioSource yes, ohno;
    public TMP_Text currtime;
    public TMP_InputField fromextrenalscranncer;
    public Toggle useexternalscanner;
    /// <summary>
    /// Line counts of the scanner text field; a change in nlines means a new line arrived.
    /// </summary>
    int lastnlines, nlines;
    public GameObject fromscannerlist;
    /// <summary>
    /// Frame countdown set to 10 after a successful validation; Update acts when it reaches 0.
    /// </summary>
    int pleasevalidate;
    public TMP_Text lastscanokdetail;
    public TMP_Text stats;
    /// <summary>
    /// Static refresh request: 0 none, 1 refresh reservations, 2 refresh and also increment
    /// RP.cloud.hidewaitpanel.
    /// </summary>
    public static int pleaserefreshreserve;
    public DeviceCameraController dcc;
    public int currentshowid = -1;
    bool lasttorchstat;
    /// <summary>
    /// Earliest TickCount for the next dirty-count poll, and the last count received; a different
    /// count triggers a reservation refresh.
    /// </summary>
    int lasttimegetdirtycount;
    int lastdirtycountvalue;
    public GameObject waitpanel;
    public GameObject scaneticketgameobject;

    public void OnDestroy()
    {
    }

    public void onddownerchange()
    {
    }
    /// <summary>
    /// Maps dropdown entries to indexes in RP.cloud.p_shows. sortdd keeps it in step, and after
    /// fillshowdd inserts the prompt at 0, option k+1 matches ddindexs[k].
    /// </summary>
    List<int> ddindexs;
    public Dropdown showdd;
    public reserveprops RP;

    /// <summary>
    /// endpoint must be set before any sqlquerysync2 call; onclean empties the list and hides the
    /// validate and clean buttons.
    /// </summary>
    void Start () {    
        endpoint = "http://www.ticketgateway.example/zp/mysqlgateway2.php54";
        refresh();
        onclean();
        refreshresults();
    }
    /// <summary>
    /// Restarts the decoder each time this object is enabled; OnDisable stops it so the camera does
    /// not keep decoding while hidden.
    /// </summary>
    public void OnEnable()
    {
        refresh();
        qdt.Play();
    }
    public void OnDisable()
    {
        qdt.Stop();
    }
    public void refresh()
    {
    }

	/// <summary>
	/// The load chain runs shows, then rooms, then users, then fillshowdd. An error at any step
	/// only detaches that step's handlers, so the chain stops there.
	/// </summary>
	void ongetshowerror(string s)
	{
		RP.cloud.OnSuccess -= ongetshowsuccess;
		RP.cloud.OnError -= ongetshowerror;
	}
	/// <summary>
	/// Stores the shows, then starts the rooms request. A negative return from getrooms removes the
	/// handlers again so they do not fire on some later unrelated reply.
	/// </summary>
	void ongetshowsuccess(string s)
	{
		RP.cloud.OnSuccess -= ongetshowsuccess;
		RP.cloud.OnError -= ongetshowerror;
		RP.cloud.parseshows(s);
		RP.cloud.OnSuccess += ongetroomsuccess;
		RP.cloud.OnError += ongetroomserror;
		if (RP.cloud.getrooms(login.loginowner, false) < 0 ) {
			RP.cloud.OnSuccess -= ongetroomsuccess;
			RP.cloud.OnError -= ongetroomserror;
		}
	}

	void ongetroomserror(string s)
	{
		RP.cloud.OnSuccess -= ongetroomsuccess;
		RP.cloud.OnError -= ongetroomserror;
	}

	/// <summary>
	/// Rooms are parsed before users are requested, because fillshowdd needs p_rooms to build each
	/// entry's room short name.
	/// </summary>
	void ongetroomsuccess(string s)
	{
		RP.cloud.OnSuccess -= ongetroomsuccess;
		RP.cloud.OnError -= ongetroomserror;
		RP.cloud.parserooms(s);

		RP.cloud.OnSuccess += ongetuserssuccess;
		RP.cloud.OnError += ongetuserserror;
		if (RP.cloud.getusers(login.loginowner) < 0 ) {
			RP.cloud.OnSuccess -= ongetuserssuccess;
			RP.cloud.OnError -= ongetuserserror;
		}
	}

	void ongetuserserror(string s)
	{
		RP.cloud.OnSuccess -= ongetuserssuccess;
		RP.cloud.OnError -= ongetuserserror;
	}

	/// <summary>
	/// Last step of the chain: shows, rooms and users are now parsed, so the dropdown can be
	/// filled.
	/// </summary>
	void ongetuserssuccess(string s)
	{
		RP.cloud.OnSuccess -= ongetuserssuccess;
		RP.cloud.OnError -= ongetuserserror;

		RP.cloud.parseusers(s);

		fillshowdd();
	}

    /// <summary>
    /// Single entry point for a code from either source. With the camera, the same code again
    /// within 2000 ms counts as a re-read. The decoder is then paused for one second with no sound
    /// and no lookup.
    /// </summary>
    public void coderead(string code)
    {
        if (!useexternalscanner.isOn) {
            if (code == lastcode && System.Environment.TickCount - lasttime < 2000) {
                qdt.Stop();
                pleaseplay = true;
                pleaseplaytime = System.Environment.TickCount + 1000;
                return;
            }
        }
        lastcode = code;
        lasttime = System.Environment.TickCount;
        // Prepaid e-tickets start with '!'. For any other code, pleaseplaytime is left as it was,
        // so the decoder restarts as soon as that older deadline has passed.
        if (code[0] != '!')
        {
            dlg.errbox("Ce n'est pas un eticket prépayé");
            ohno.Play();
            qdt.Stop();
            pleaseplay = true;
            return;
        }

        // Pads the code with spaces inserted at offset 32, the end of the 16-character formule
        // field (offsets 18–33), until it is 51 characters long. For example, a 49-character code
        // gets two spaces. Codes shorter than 32 or longer than 50 characters are not changed, and
        // getacode2 rejects them.
        while (code.Length >= 32 && code.Length < 51)
        {
            code = code.Substring(0,32)+" "+ code.Substring(32);
        }

        // The lookup runs synchronously; the decoder is then paused for one second so the same QR
        // code is not read again at once.
        getacode2(code);
        qdt.Stop();
        pleaseplay = true;
        pleaseplaytime = System.Environment.TickCount + 1000;
    }
	/// <summary>
	/// Rebuilds the text from scratch, one line per ticket as sn*rang(price€ type formule). The
	/// validate and clean buttons appear only when the list is not empty.
	/// </summary>
	void refreshresults()
	{
		lastscanokdetail.text = "("+etickets.Count.ToString()+" etickets)";

		int i;
		bool stat = false;
		for (i = 0; i < etickets.Count; i++) {
            lastscanokdetail.text += "\n";

            if (System.DateTime.Now - etickets[i].dt > new System.TimeSpan(731, 0, 0, 0)) {
                lastscanokdetail.text += "<color=orange>Périmé:";
                // The orange tag closes right after the label, so only "Périmé:" is coloured.
                lastscanokdetail.text += "</color>";
            }
            if (!etickets[i].payd) {
                lastscanokdetail.text += "<color=red>Non payé:";
            }
            lastscanokdetail.text = lastscanokdetail.text + etickets[i].sn.ToString() + "*" + etickets[i].rang.ToString()
				    + "(" + etickets[i].price.ToString() + "€ " + etickets[i].type + " " + etickets[i].formule + ")   ";
            stat = true;
		    // Closes the red tag opened before the ticket text, so the whole line of an unpaid
		    // ticket is red.
		    if (!etickets[i].payd) {
                lastscanokdetail.text += "</color>";
            }
        }
        validatebutton.SetActive(stat);
        cleanbutton.SetActive(stat);
	}

	/// <summary>
	/// validateres = 1 makes Update leave the wait panel alone until dovalidate ends with 0 or a
	/// negative code.
	/// </summary>
	public void onvalidate()
	{
        this.waitpanel.SetActive(true);
        this.validateres = 1;
        this.validateresstr = "";
        this.StartCoroutine(dovalidate());
	}

    /// <summary>
    /// Splits each ticket's price into place, meal and drink shares, and makes sure the show has a
    /// tariff of each needed kind at exactly that price. It saves the show after each addition. On
    /// failure the wait panel stays visible, and Update hides it and shows validateresstr.
    /// </summary>
    IEnumerator dovalidate()
    {

        // The show and the reservation must already be loaded in RP.cloud; the failure codes are
        // -1 and -2.
        int showpos = this.RP.cloud.getshowposfromid(this.currentshowid);
        if (showpos < 0)
        {
            this.validateres = -1;
            this.validateresstr = "erreur interne #1";
            yield break;
        }
        if (this.RP.cloud.getreserveposfromid(this.currentreservationid) < 0)
        {
            this.validateres = -2;
            this.validateresstr = "erreur interne #2";
            yield break;
        }
        int i;
        for (i = 0; i < this.etickets.Count; i++)
        {
            // A normal price of 0 is treated as 14; diffToPlaceBase is how far the show price is
            // above 14.
            double sp = this.RP.cloud.p_shows[showpos].normalshowprice;
            if (sp == 0)
            {
                sp = 14;
            }
            double diffToPlaceBase = sp - 14;
            double neededPlacePrice = 0;
            double repasPrice = 0;
            double boissonsPrice = 0;
            string boissonTarifname = "";
            oneeticket et = this.etickets[i];
            // The formule text chooses the split. For a show price of 16 (diff 2): REPAS at 25
            // gives place 13 and meal 14; PELOU or PARA at 30 gives place 13, meal 14 and drink 5;
            // any other formule at 14 gives place 16. REPAS is tested first, so it wins when a
            // formule has both words.
            if (this.etickets[i].formule.IndexOf("REPAS") >= 0 || this.etickets[i].formule.IndexOf("repas") >= 0 || this.etickets[i].formule.IndexOf("Repas") >= 0)
            {
                neededPlacePrice = 11 + diffToPlaceBase;
                repasPrice = this.etickets[i].price - 11;
                et.placeprice = neededPlacePrice;
                et.repasprice = repasPrice;
            }
            else if (this.etickets[i].formule.IndexOf("PELOU") >= 0 || this.etickets[i].formule.IndexOf("pelou") >= 0 || this.etickets[i].formule.IndexOf("Pélou") >= 0 || this.etickets[i].formule.IndexOf("pélou") >= 0)
            {
                neededPlacePrice = 11 + diffToPlaceBase;
                repasPrice = this.etickets[i].price - 16;
                boissonsPrice = 5;
                et.placeprice = neededPlacePrice;
                et.repasprice = repasPrice;
                et.boissonprice = boissonsPrice;
                boissonTarifname = "PEL";
            }
            else if (this.etickets[i].formule.IndexOf("PARA") >= 0 || this.etickets[i].formule.IndexOf("para") >= 0 || this.etickets[i].formule.IndexOf("Para") >= 0)
            {
                neededPlacePrice = 11 + diffToPlaceBase;
                repasPrice = this.etickets[i].price - 16;
                boissonsPrice = 5;
                et.placeprice = neededPlacePrice;
                et.repasprice = repasPrice;
                et.boissonprice = boissonsPrice;
                boissonTarifname = "PAR";
            }
            else
            {
                neededPlacePrice = this.etickets[i].price + diffToPlaceBase;
                et.placeprice = neededPlacePrice;
            }
            // Writes the changed copy back so the shares stay on the list entry.
            this.etickets[i] = et;
            // Tariffs are separated by ';', with fields name:price:kind:tva:...:colour, where kind
            // 0 is place, 1 meal and 2 drink. Entries with fewer than 5 fields are skipped. prices
            // is split again for each ticket, so a tariff added for one ticket is found for later
            // tickets.
            string[] tarifs = this.RP.cloud.p_shows[showpos].prices.Split(';');
            int firsttvatypeplace = -1;
            int firsttvatyperepas = -1;
            int firsttvatypeboissons = -1;
            int j;
            // Records the tva field of the first tariff of each kind so that new tariffs of that
            // kind reuse it.
            for (j = 0; j < tarifs.Length; j++)
            {
                string[] s = tarifs[j].Split(':');
                if (s.Length >= 5)
                {
                    if (s[2] == "0" && firsttvatypeplace == -1)
                    {
                        int.TryParse(s[3], out firsttvatypeplace);
                    }
                    if (s[2] == "1" && firsttvatyperepas == -1)
                    {
                        int.TryParse(s[3], out firsttvatyperepas);
                    }
                    if (s[2] == "2" && firsttvatypeboissons == -1)
                    {
                        int.TryParse(s[3], out firsttvatypeboissons);
                    }
                }
            }
            // Looks for a place tariff at exactly neededPlacePrice. A match breaks with j below
            // tarifs.Length; no match leaves j equal to tarifs.Length.
            for (j = 0; j < tarifs.Length; j++)
            {
                string[] s = tarifs[j].Split(':');
                if (s.Length >= 5)
                {
                    double dTarifprice;
                    // Commas become dots before an invariant parse, so "13,5" reads as 13.5. The
                    // comparison below is exact equality on doubles.
                    double.TryParse(s[1].Replace(',', '.'), NumberStyles.Any
                        , CultureInfo.InvariantCulture
    , out dTarifprice);
                    if (dTarifprice == neededPlacePrice && s[2] == "0")
                    {
                        //ok
                        break;
                    }
                }
            }
            if (j == tarifs.Length)
            {
                if (firsttvatypeplace == -1)
                {
                    firsttvatypeplace = 0;
                }

                Color32 c = Color.white;
                // Packs the colour as r in the low byte up to an alpha byte of FF; white gives
                // 0xFFFFFFFF.
                uint newtarifcolor = c.r | (uint)(c.g << 8) | (uint)(c.b << 16) | 0xFF000000;

                // For example, place 13 produces "Place13:13:0:<tva>:1:4294967295". The ';'
                // separator is added only when prices is not empty.
                string newtarifname = "Place"+ neededPlacePrice.ToString() + ":" + neededPlacePrice.ToString() + ":0:"+ firsttvatypeplace.ToString() + ":1:" + newtarifcolor.ToString();
                if (this.RP.cloud.p_shows[showpos].prices.Length > 0)
                {
                    this.RP.cloud.p_shows[showpos].prices += ";";
                }
                this.RP.cloud.p_shows[showpos].prices += newtarifname;
                // updateshowret is reset before the request. The first wait calls updateshow each
                // frame until it returns a non-negative value; the second waits for updateshowok
                // or updateshowerr to set 1 or -1.
                this.RP.cloud.OnSuccess += this.updateshowok;
                this.RP.cloud.OnError += this.updateshowerr;
                this.updateshowret = 0;
                yield return new WaitUntil(() => this.RP.cloud.updateshow(login.loginowner, login.loginid
                    , this.RP.cloud.p_shows[showpos]) >= 0);
                yield return new WaitUntil(() => this.updateshowret != 0);
                // A failed save stops the whole validation with -3, and any tickets after this one
                // are not processed.
                if (this.updateshowret < 0)
                {
                    this.RP.cloud.OnSuccess -= this.updateshowok;
                    this.RP.cloud.OnError -= this.updateshowerr;
                    this.validateres = -3;
                    this.validateresstr = "erreur pendant l'ajout d'un tarif";
                    yield break;
                }
                // Deactivating and then reactivating RP's GameObject runs its OnDisable and
                // OnEnable handlers again.
                this.RP.gameObject.SetActive(false);
                this.RP.gameObject.SetActive(true);

            }
            // A meal tariff is needed only when the meal share is positive; for example, REPAS at
            // 11 gives a meal share of 0 and adds no meal tariff.
            if (repasPrice > 0)
            {
                for (j = 0; j < tarifs.Length; j++)
                {
                    string[] s = tarifs[j].Split(':');
                    if (s.Length >= 5)
                    {
                        double dTarifprice;
                        double.TryParse(s[1].Replace(',', '.'), NumberStyles.Any
                            , CultureInfo.InvariantCulture
        , out dTarifprice);
                        if (dTarifprice == repasPrice && s[2] == "1")
                        {
                            //ok
                            break;
                        }
                    }
                }
                if (j == tarifs.Length)
                {
                    Color32 c = Color.white;
                    uint newtarifcolor = c.r | (uint)(c.g << 8) | (uint)(c.b << 16) | 0xFF000000;

                    string newtarifname = "Repas" + repasPrice.ToString() + ":" + repasPrice.ToString() + ":1:" + 
                        firsttvatyperepas.ToString() + ":0:" + newtarifcolor.ToString();
                    if (this.RP.cloud.p_shows[showpos].prices.Length > 0)
                    {
                        this.RP.cloud.p_shows[showpos].prices += ";";
                    }
                    this.RP.cloud.p_shows[showpos].prices += newtarifname;
                    this.RP.cloud.OnSuccess += this.updateshowok;
                    this.RP.cloud.OnError += this.updateshowerr;
                    this.updateshowret = 0;
                    yield return new WaitUntil(() => this.RP.cloud.updateshow(login.loginowner, login.loginid,
                        this.RP.cloud.p_shows[showpos]) >= 0);
                    yield return new WaitUntil(() => this.updateshowret != 0);
                    if (this.updateshowret < 0)
                    {
                        this.RP.cloud.OnSuccess -= this.updateshowok;
                        this.RP.cloud.OnError -= this.updateshowerr;
                        this.validateres = -3;
                        this.validateresstr = "erreur pendant l'ajout d'un tarif";
                        yield break;
                    }
                    this.RP.gameObject.SetActive(false);
                    this.RP.gameObject.SetActive(true);

                }
            }
            // A drink tariff must also match the name Boisson plus PEL or PAR, so PELOU and PARA
            // drinks get separate tariffs even at the same price.
            if (boissonsPrice > 0)
            {
                for (j = 0; j < tarifs.Length; j++)
                {
                    string[] s = tarifs[j].Split(':');
                    if (s.Length >= 5)
                    {
                        double dTarifprice;
                        double.TryParse(s[1].Replace(',', '.'), NumberStyles.Any
                            , CultureInfo.InvariantCulture
        , out dTarifprice);
                        if (dTarifprice == boissonsPrice && s[2] == "2" && s[0] == "Boisson"+ boissonTarifname)
                        {
                            //ok
                            break;
                        }
                    }
                }
                if (j == tarifs.Length)
                {
                    Color32 c = Color.white;
                    uint newtarifcolor = c.r | (uint)(c.g << 8) | (uint)(c.b << 16) | 0xFF000000;

                    string newtarifname = "Boisson"+boissonTarifname+":" + boissonsPrice.ToString() + ":2:" + 
                        firsttvatypeboissons.ToString() + ":0:" + newtarifcolor.ToString();
                    if (this.RP.cloud.p_shows[showpos].prices.Length > 0)
                    {
                        this.RP.cloud.p_shows[showpos].prices += ";";
                    }
                    this.RP.cloud.p_shows[showpos].prices += newtarifname;
                    this.RP.cloud.OnSuccess += this.updateshowok;
                    this.RP.cloud.OnError += this.updateshowerr;
                    this.updateshowret = 0;
                    yield return new WaitUntil(() => this.RP.cloud.updateshow(login.loginowner, login.loginid,
                        this.RP.cloud.p_shows[showpos]) >= 0);
                    yield return new WaitUntil(() => this.updateshowret != 0);
                    if (this.updateshowret < 0)
                    {
                        this.RP.cloud.OnSuccess -= this.updateshowok;
                        this.RP.cloud.OnError -= this.updateshowerr;
                        this.validateres = -3;
                        this.validateresstr = "erreur pendant l'ajout d'un tarif";
                        yield break;
                    }
                    this.RP.gameObject.SetActive(false);
                    this.RP.gameObject.SetActive(true);
                }
            }
        }
        // On success, Update counts pleasevalidate down over 10 frames, then calls
        // RP.onvalidtescannedetickets and closes this screen.
        validateres = 0;
        this.waitpanel.SetActive(false);
        pleasevalidate = 10;
    }

	/// <summary>
	/// Reports the add-ticket request's result in numticketadded: -1 for an error, 1 for success.
	/// </summary>
	public void onaddticketerror(string s)
	{
		RP.cloud.OnError -= onaddticketerror;
		RP.cloud.OnSuccess -= onaddticketsuccess;
		numticketadded = -1;
	}

	public void onaddticketsuccess(string s)
	{
		// The reply text is parsed as the ticket number; numticket stays 0 if the text is not an
		// integer.
		int.TryParse(s, out numticket);
		numticketadded = 1;
	}

	/// <summary>
	/// Detaches both handlers so the shared cloud events do not call back into dovalidate again;
	/// the 1 or -1 ends dovalidate's wait.
	/// </summary>
	void updateshowok(string s)
	{
		this.RP.cloud.OnSuccess -= updateshowok;
		this.RP.cloud.OnError -= updateshowerr;
		this.updateshowret = 1;
	}

	void updateshowerr(string s)
	{
		this.RP.cloud.OnSuccess -= updateshowok;
		this.RP.cloud.OnError -= updateshowerr;
		this.updateshowret = -1;
	}

    /// <summary>
    /// Replaces the list rather than clearing it, then redraws the text, which also hides both
    /// buttons.
    /// </summary>
    public void onclean()
    {
        etickets = new List<oneeticket>();
        lastscanokdetail.text = "";
        refreshresults();
    }

    /// <summary>
    /// Reads a 51-character code laid out as: type at 3, date yyyyMMdd at 4–11, time HHmmss at
    /// 12–17, formule at 18–33, price at 34–37, row id at 38–45 and rang at 46–48. Each rejection
    /// shows a dialog and plays the error sound.
    /// </summary>
    void getacode2(string code)
    {
        if (code.Length != 51)
        {
            dlg.errbox("eTicket prépayé : code non reconnu #1");
            ohno.Play();
            return;
        }
        string type = code.Substring(3, 1);
        string sdate = code.Substring(4, 8);
        string stime = code.Substring(12, 6);
        string formule = code.Substring(18, 16);
        string sprice = code.Substring(34, 4);
        string ssn = code.Substring(38, 8);
        string srang = code.Substring(46, 3);
        int sn, rg;
        // The row id and rang must both be numeric before the database is queried.
        if (!int.TryParse(ssn, out sn) || !int.TryParse(srang, out rg))
        {
            dlg.errbox("eTicket prépayé : code non reconnu #2");
            ohno.Play();
            return;
        }
        string[] status = null;
        // rg - 1 turns the 1-based rang into an index into the status list.
        int st = geteticketstatus(sn, rg - 1, ref status);
        // A negative status means the query failed (-1) or the rang is outside the status list
        // (-3). If no row matches, the status is 0: not cancelled, not used, not paid, so the
        // ticket is added as unpaid.
        if (st < 0)
        {
            dlg.errbox("eTicket prépayé : code non reconnu #3");
            ohno.Play();
            return;
        }
        // Flag 16 rejects a cancelled ticket and flag 8 a ticket already used; bit 1, read below,
        // sets payd.
        if ((st & 16) != 0)
        {
            dlg.errbox("eTicket prépayé : erreur ticket marqué comme annulé");
            ohno.Play();
            return;
        }
        if ((st & 8) != 0)
        {
            ohno.Play();
            // Shows the part of the entry after its flags, which marketicketasused writes as the
            // time of use.
            dlg.errbox("eTicket prépayé : erreur ticket déjà utilisé : " + status[rg - 1].Substring(status[rg - 1].Split(':')[0].Length + 1));
            return;
        }
        oneeticket et = new oneeticket();
        et.repasprice = 0;
        et.placeprice = 0;
        et.boissonprice = 0;
        et.reserveplacepropspos = -1;
        et.reserverepaspropspos = -1;
        et.reserveboissonpropspos = -1;
        uint.TryParse(ssn, out et.sn);
        // The 4-character price field is parsed invariantly after turning commas into dots, so
        // "25,5" becomes 25.5.
        double.TryParse(sprice.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out et.price);
        uint.TryParse(srang, out et.rang);
        // Removes trailing spaces, including any padding added by coderead.
        while (formule.Length > 0 && formule[formule.Length - 1] == ' ')
        {
            formule = formule.Substring(0, formule.Length - 1);
        }
        et.formule = formule;
        et.type = type;
        et.payd = (st & 1) != 0;
        et.dt = System.DateTime.ParseExact(sdate + " " + stime, "yyyyMMdd HHmmss", CultureInfo.InvariantCulture);
        et.status = status;
        int i;
        // A ticket is a duplicate when both sn and rang match an entry already in the list; it is
        // then refused with a dialog.
        for (i = 0; i < etickets.Count; i++)
        {
            if (etickets[i].sn == et.sn && etickets[i].rang == et.rang)
            {
                break;
            }
        }
        if (i == etickets.Count)
        {
            yes.Play();
            etickets.Add(et);
            refreshresults();
            return;
        }
        dlg.errbox("eTicket prépayé : déjà dans la liste");
        ohno.Play();
    }

    /// <summary>
    /// Removes at most one leading and one trailing double quote from a field.
    /// </summary>
    string clean(string s)
    {
        if (s[0] == '"')
        {
            s = s.Substring(1);
        }
        if (s[s.Length - 1] == '"')
        {
            s = s.Substring(0, s.Length - 1);
        }
        return s;
    }

    /// <summary>
    /// Blocks until the query returns. It splits the reply into rows on "},{", the rows into fields
    /// on ',', and each field on the `":"` separator. Only fields with exactly one separator count.
    /// If several rows hold both nplace and status, the last one sets stats and the result.
    /// </summary>
    int geteticketstatus(int id, int rang, ref string[] stats)
    {
        string Q = "select * from eticketsnew where id=" + id.ToString();
        sqlquerysync2(Q, "1");
        statusrang = rang;
        statusresult = 0;
        if (answer.Length > 3 && answer.Substring(0, 3) == "OK*")
        {
            string[] rows = answer.Substring(3).Split(new string[] { "},{" }, StringSplitOptions.None);
            for (int i = 0; i < rows.Length; i++)
            {
                string status = null;
                int nplace = -1;
                foreach (string field in rows[i].Split(','))
                {
                    string[] kv = field.Split(new string[] { "\":\"" }, StringSplitOptions.None);
                    if (kv.Length == 2)
                    {
                        if (clean(kv[0]) == "nplace")
                        {
                            int.TryParse(clean(kv[1]), out nplace);
                        }
                        if (clean(kv[0]) == "status")
                        {
                            status = clean(kv[1]);
                        }
                    }
                }
                // For example, status "1:a;9:b" with rang index 1 gives stats of two entries and a
                // result of 9, meaning used and paid. If the flags are not numeric, the result
                // stays 0.
                if (status != null && nplace != -1)
                {
                    stats = status.Split(';');
                    int st;
                    if (statusrang < 0 || stats.Length <= statusrang)
                    {
                        statusresult = -3;
                    }
                    else if (int.TryParse(stats[statusrang].Split(':')[0], out st))
                    {
                        statusresult = st;
                    }
                }
            }
        }
        else
        {
            statusresult = -1;
        }
        return statusresult;
    }

    /// <summary>
    /// Sends the query escaped in a GET URL with a 10 s timeout, and spins until the request is
    /// done, blocking the frame. The reply goes into answer: "ERR*" plus the error with return -1,
    /// "OK*" plus the body with return 0, or "NOK" for an empty body with return -2.
    /// </summary>
    int sqlquerysync2(string Q, string type = "1")
    {
        string url = endpoint + "?query=" + UnityWebRequest.EscapeURL(Q);
        using UnityWebRequest www = UnityWebRequest.Get(url);
        www.timeout = 10;
        www.SendWebRequest();
        while (!www.isDone)
        {
        }
        if (www.isNetworkError || www.isHttpError)
        {
            answer = "ERR*" + www.error;
            return -1;
        }
        if (www.downloadHandler.text.Length > 0)
        {
            answer = "OK*" + www.downloadHandler.text;
        }
        else
        {
            answer = "NOK";
            return -2;
        }
        return 0;
    }

    /// <summary>
    /// Both scan handlers restore the torch to the user's last choice 500 ms later through Update.
    /// </summary>
    void onscanerr(string s)
    {
        RP.cloud.OnError -= onscanerr;
        RP.cloud.OnSuccess -= onscanok;
        ohno.Play();
        settorchstat = lasttorchstat;
        pleasesettorchtime = System.Environment.TickCount + 500;
        pleasesettorch = true;
        dlg.errbox("Erreur dans onscanerr: " + s);
    }

    /// <summary>
    /// Shows the time, the reservation holder's name, and the name and price of the tariff at
    /// position rang. The tariff part appears only when the tariff has at least 6 fields.
    /// </summary>
    void onscanok(string s)
    {
        RP.cloud.OnError -= onscanerr;
        RP.cloud.OnSuccess -= onscanok;
        int showpos = RP.cloud.getshowposfromid(currentshowid);
        if (showpos < 0)
        {
            return;
        }
        int respos = RP.cloud.getreserveposfromid((int)resid);
        if (respos >= 0)
        {
            lastscanokdetail.text = System.DateTime.Now.ToLongTimeString();
            lastscanokdetail.text += " " + RP.cloud.p_reserves[respos].firstname + " " + RP.cloud.p_reserves[respos].lastname + " ";
            string[] types = RP.cloud.p_reserves[respos].types.Split(';');
            if (types.Length > rang)
            {
                int tarifid = -1;
                if (int.TryParse(types[rang], out tarifid))
                {
                    string[] tarifs = RP.cloud.p_shows[showpos].prices.Split(';');
                    if (tarifs.Length > tarifid)
                    {
                        string[] tarifopt = tarifs[tarifid].Split(':');
                        if (tarifopt.Length >= 6)
                        {
                            lastscanokdetail.text += tarifopt[0] + " " + tarifopt[1] + "€";
                        }
                    }
                }
            }
        }
        yes.Play();
        settorchstat = lasttorchstat;
        pleasesettorchtime = System.Environment.TickCount + 500;
        pleasesettorch = true;
    }

    /// <summary>
    /// Scanner input ends each code with '\n', so the second-to-last piece is the last complete
    /// line. For example, "abc\ndef\n" gives nlines 3 and returns "def". Text with no newline
    /// returns unchanged with nlines 1, and empty text gives nlines 0.
    /// </summary>
    string getlastline(string s)
    {
        nlines = 0;
        if (s.Length == 0)
        {
            return s;
        }
        string[] lines = s.Split('\n');
        nlines = lines.Length;
        if (nlines > 1)
        {
            return lines[nlines - 2];
        }
        return s;
    }

    void Update () {

		// Decrements and tests in one step, so the action runs once, on the frame the countdown
		// reaches 0.
		if ( (pleasevalidate > 0) && ((pleasevalidate-=1) == 0) )
		{
			this.RP.onvalidtescannedetickets();
			this.onback();
		}
		// Only a negative result hides the panel here; success hides it in dovalidate itself.
		if (validateres != 1)
		{
			if (this.waitpanel.activeSelf)
			{
                if (validateres < 0)
                {
                    this.waitpanel.SetActive(false);
                    dlg.errbox(validateresstr);
                }
			}
		}
		if (!useexternalscanner.isOn) {
            fromscannerlist.SetActive(false);
        } else {
            fromscannerlist.SetActive(true);
			// The scanner field is not read while dlg.dlgresult is -1.
			if (dlg.dlgresult == -1) {
			} else {
				qdt.Stop();
                // Keeps focus on the field so the scanner's keystrokes go into it.
                if (!fromextrenalscranncer.isFocused)
                {
                    fromextrenalscranncer.Select();
                }
                string s = getlastline(fromextrenalscranncer.text);
                // Acts only when the line count changes, so each completed line is handled once.
                if (lastnlines != nlines)
                {
                    Debug.Log(nlines.ToString() + "[" + s + "]");
                    lastnlines = nlines;
                    if (s.Length > 0)
                    {
                        string dec = "";
                        // A line that decrypts with pcloud.DecryptString or starts with '!'
                        // reaches coderead, which still rejects anything not starting with '!'.
                        if (pcloud.DecryptString(s, ref dec) || s[0] == '!')
                        {
                            coderead(s);
                        }
                        // After more than 10 lines the field and both counters are reset, so the
                        // next line is compared from 0.
                        if (nlines > 10)
                        {
                            fromextrenalscranncer.text = "";
                            lastnlines = 0;
                            nlines = 0;
                        }
                    }
                }
            }
        }

        if (pleasesettorch && pleasesettorchtime < System.Environment.TickCount)
        {
            pleasesettorch = false;
            dcc.setTorch(settorchstat);
        }

        DateTime n = DateTime.Now;

		// Clock shown as dd/MM/yyyy HH:mm:ss.fff.
		currtime.text = n.Day.ToString("00")+"/"+n.Month.ToString("00") + "/" + n.Year.ToString("0000") + " " 
			+ n.Hour.ToString("00") + ":" + n.Minute.ToString("00") + ":" + n.Second.ToString("00") +"."+n.Millisecond.ToString("000");
        if (!useexternalscanner.isOn)
        {
            // Camera mode only: after the pause, the decoder restarts and the torch is restored
            // 500 ms later.
            if (pleaseplay && pleaseplaytime < System.Environment.TickCount)
            {
                pleaseplay = false;
                qdt.Play();
                settorchstat = lasttorchstat;
                pleasesettorchtime = System.Environment.TickCount + 500;
                pleasesettorch = true;
            }
        }

        // Refreshes only when RP.cloud has no request in progress; a value of 2 also increments
        // hidewaitpanel.
        if (pleaserefreshreserve != 0 && RP.cloud.currequest == 0)
        {
            var hidewaitpanel = pleaserefreshreserve==2;
            pleaserefreshreserve = 0;
            refreshreserve(hidewaitpanel);
        }
        // The dirty-count handlers set the next poll time 1000 ms after each reply or error, so
        // the count is polled about once a second while a show is selected.
        if (this.currentshowid > 0 && System.Environment.TickCount >= lasttimegetdirtycount)
        {
            this.RP.cloud.OnSuccess3 += this.ongetshowdirtycountok;
            this.RP.cloud.OnError3 += this.ongetshowdirtycounterr;
            if (this.RP.cloud.getshowdirtycount(login.loginowner, this.currentshowid) < 0)
            {
                this.RP.cloud.OnSuccess3 -= this.ongetshowdirtycountok;
                this.RP.cloud.OnError3 -= this.ongetshowdirtycounterr;
            }
        }
    }

    public void selectedshowchange()
    {
    }

    /// <summary>
    /// Attaches handlers before the request and removes them again if getreserves returns a
    /// negative value.
    /// </summary>
    void refreshreserve(bool hidewaitpanel)
    {
        RP.cloud.OnError += ongetreserveerror;
        RP.cloud.OnSuccess += ongetreservesuccess;
        if (hidewaitpanel)
        {
            RP.cloud.hidewaitpanel += 1;
        }
        if (RP.cloud.getreserves(this.currentshowid, login.loginowner, false) < 0)
        {
            RP.cloud.OnError -= ongetreserveerror;
            RP.cloud.OnSuccess -= ongetreservesuccess;
        }
    }
    void ongetreserveerror(string s)
    {
        RP.cloud.OnError -= ongetreserveerror;
        RP.cloud.OnSuccess -= ongetreservesuccess;
    }

    /// <summary>
    /// Counts, over place-kind tariffs only and skipping refunded entries, how many were paid
    /// (printed not "0") and how many were scanned (non-empty scanned value). For example, 3 paid
    /// and 2 scanned gives "2/3 scannés (66.67%)"; with no paid entries the percentage is 0.
    /// </summary>
    void ongetreservesuccess(string s)
    {
        RP.cloud.OnError -= ongetreserveerror;
        RP.cloud.OnSuccess -= ongetreservesuccess;
        RP.cloud.parsereserves(s, false);
        int i;
        int npaid = 0;
        int ncounted = 0;

        int showpos = RP.cloud.getshowposfromid(this.currentshowid);
        if (showpos < 0)
        {
            return;
        }
        var tarifs = RP.cloud.p_shows[showpos].prices.Split(';');

        for (i = 0; i < RP.cloud.p_reserves.Count; i++)
        {
            var ts = RP.cloud.p_reserves[i].types.Split(';');
            var prs = RP.cloud.p_reserves[i].printed.Split(';');
            var scan = RP.cloud.p_reserves[i].scanned.Split(';');
            var rf = RP.cloud.p_reserves[i].refunded.Split(';');

            for (int j = 0; j < prs.Length; j++)
            {
                int tarifid = -1;
                int.TryParse(ts[j], out tarifid);

                if (tarifid >= 0 && tarifid < tarifs.Length)
                {
                    var tarifopt = tarifs[tarifid].Split(':');
                    if (tarifopt[2] == "0" /* reserve place only*/)
                    {
                        if (rf.Length > j && rf[j] == "1")
                        {
                            continue;
                        }
                        if (prs[j] != "0")
                        {
                            npaid += 1;
                        }
                        if (scan.Length > j && scan[j].Length > 0)
                        {
                            ncounted += 1;
                        }
                    }
                }
            }

        }

        float perc = (npaid == 0) ? 0f : ((float)ncounted / npaid);
        perc = perc * 100f;
        stats.text = ncounted.ToString() + "/" + npaid.ToString() + " scannés (" + perc.ToString("0.00") + "%)";
        qdt.Play();
        this.settorchstat = lasttorchstat;
        pleasesettorchtime = System.Environment.TickCount + 500;
        pleasesettorch = true;

    }

    /// <summary>
    /// Stops the decoder and hides the scan screen; OnDisable stops it too if this object is
    /// deactivated.
    /// </summary>
    public void onback()
    {
        qdt.Stop();
        scaneticketgameobject.SetActive(false);
    }
    /// <summary>
    /// Adds flag 8 to this ticket's status entry and appends the current time, so "1:x" becomes
    /// "9:&lt;now&gt;". It then joins all entries with ';' and writes them back with single quotes
    /// doubled. Returns -1 if the query fails, -2 if the flags are not numeric, and 0 on success.
    /// </summary>
    public int marketicketasused(oneeticket eticket)
    {
        int statbit = 0;
        if (int.TryParse(eticket.status[(int)eticket.rang - 1].Split(':')[0], out statbit))
        {
            statbit = statbit | 8;
            var dt = System.DateTime.Now;
            string snowDate = dt.ToString("yyy") + "-" + dt.ToString("MM") + "-" + dt.ToString("dd") + " "
                + dt.ToString("HH") + ":" + dt.ToString("mm") + ":" + dt.ToString("ss");

            eticket.status[(int)eticket.rang - 1] = statbit.ToString() + ":" + snowDate;

            string su = "";
            for (uint i = 0; i < eticket.status.Length; i++)
            {
                if (i > 0)
                {
                    su += ";";
                }
                su += eticket.status[i];
            }

            string Q = "UPDATE eticketsnew SET status='" + su.Replace("'", "''") + "' WHERE id=" + eticket.sn.ToString();


            if (this.sqlquerysync2(Q) < 0)
            {
                return -1;
            }
            return 0;
        }
        return -2;
    }

    /// <summary>
    /// Returns "??" when no room has this id.
    /// </summary>
    private string getroomshortname(int id)
    {
        int i; int found=-1;
        for (i=0; i<RP.cloud.p_rooms.Count; i++)
        {
            if (id == RP.cloud.p_rooms[i].id)
            {
                found = i;
                break;
            }
        }
        if (found >= 0 && RP.cloud.p_rooms.Count > found)
        {
            return RP.cloud.p_rooms[found].shortname;
        }
        return "??";
    }

    /// <summary>
    /// Lists shows starting no earlier than 180 minutes ago, each as "date time room name" with the
    /// date in fr-FR format. sortdd parses that date back. The prompt is inserted at index 0 after
    /// sorting so it stays first.
    /// </summary>
    public void fillshowdd()
    {
        int i;

        ddindexs = new List<int>();
        showdd.options = new List<Dropdown.OptionData>();
        var limit = System.DateTime.Now+new System.TimeSpan(0,-180,0);
        for (i = 0; i < RP.cloud.p_shows.Count; i++)
        {
            if (RP.cloud.p_shows[i].dt >= limit)
            {
                string roomname = getroomshortname(RP.cloud.p_shows[i].room);
                Dropdown.OptionData optData = new Dropdown.OptionData(
RP.cloud.p_shows[i].dt.ToString(new CultureInfo("fr-FR")) + " " + roomname + " " + RP.cloud.p_shows[i].showname
);
                
                showdd.options.Add(optData);
                ddindexs.Add(i);
            }
        }
        sortdd();
        {
            Dropdown.OptionData optData = new Dropdown.OptionData("Choisissez un spectacle...");
            showdd.options.Insert(0, optData);
            showdd.captionText.text = "Choisissez un spectacle...";
            showdd.value = 0;
        }
    }
    /// <summary>
    /// Bubble sort by the date and time in the first two space-separated tokens; it repeats passes
    /// until a pass makes no swap. Option texts and ddindexs are swapped together to keep the
    /// mapping aligned.
    /// </summary>
    void sortdd()
    {
        bool needanotherpass = true;
        while (needanotherpass)
        {
            needanotherpass = false;
            for (int i = 0; i < showdd.options.Count - 1; i++)
            {
                Dropdown.OptionData o1 = showdd.options[i];
                Dropdown.OptionData o2 = showdd.options[i + 1];
                string s1 = o1.text;
                string s2 = o2.text;
                string[] s1s = s1.Split(' ');
                string[] s2s = s2.Split(' ');
                if (s1s.Length >= 2 && s2s.Length >= 2)
                {
                    var dt1 = System.DateTime.ParseExact(s1s[0] + " " + s1s[1], "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    var dt2 = System.DateTime.ParseExact(s2s[0] + " " + s2s[1], "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

                    if (dt1 > dt2)
                    {
                        showdd.options[i].text = s2;
                        showdd.options[i + 1].text = s1;
                        int buf = ddindexs[i];
                        ddindexs[i] = ddindexs[i + 1];
                        ddindexs[i + 1] = buf;
                        needanotherpass = true;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Expects a reply of the form "n*rest". When n differs from the last value, it requests a
    /// refresh through pleaserefreshreserve; a malformed reply only schedules the next poll.
    /// </summary>
    private void ongetshowdirtycountok(string s)
    {
        this.RP.cloud.OnSuccess3 -= this.ongetshowdirtycountok;
        this.RP.cloud.OnError3 -= this.ongetshowdirtycounterr;
        string[] ss = s.Split('*');
        if (ss.Length == 2 )
        {
            int n = 0;
            if (int.TryParse(ss[0], out n))
            {
                if (n != this.lastdirtycountvalue)
                {
                    if (this.lastdirtycountvalue == -1)
                    {
                        pleaserefreshreserve = 1; // full refresh
                    }
                    else
                    {
                        pleaserefreshreserve = 2; // full refresh with cleaning waitpanel
                    }
                    this.lastdirtycountvalue = n;
                }
            }
        }
        this.lasttimegetdirtycount = System.Environment.TickCount + 1000;
    }
    private void ongetshowdirtycounterr(string s)
    {
        this.RP.cloud.OnSuccess3 -= this.ongetshowdirtycountok;
        this.RP.cloud.OnError3 -= this.ongetshowdirtycounterr;
        this.lasttimegetdirtycount = System.Environment.TickCount + 1000;
        Debug.LogError("ongetshowdirtycounterr "+s);
    }

    /// <summary>
    /// Remembers the user's torch choice so it can be restored after scans and decoder restarts.
    /// </summary>
    public void ontorchchange(bool stat)
    {
        this.lasttorchstat = stat;
    }

}
