/*
 * Runs a ticket-checking screen. On start it loads shows, rooms and users for the current owner
 * through a chain of cloud callbacks, then fills a dropdown with upcoming shows. Once a show is
 * picked, it loads that show's reservations and displays scan statistics. Codes arrive either from
 * the camera decoder calling coderead, or, when the external-scanner toggle is on, from lines
 * typed into an input field that Update reads. coderead checks each code against the loaded
 * reservations, plays a sound for the outcome and posts the updated scanned list. Update restarts
 * the camera and torch after short tick delays and polls a per-show dirty counter once a second to
 * trigger reservation reloads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
//-----------------------------------------------------------------------------------------
public class mainscan : MonoBehaviour
{
    /// <summary>
    /// Camera decoder; Stop pauses reading while a result is handled and Play resumes it.
    /// </summary>
    public QRDecodeTest qdt;
    public GameObject ddownerslist;
    /// <summary>
    /// Owner id captured in Start. It is written back to the static login.loginowner in OnDestroy
    /// and onback, because onddownerchange overwrites that static.
    /// </summary>
    public int saveowner;
    //--------------------------------------------------
    public dlgbox dlg;
    /// <summary>
    /// Reservation id and zero-based ticket index of the last accepted code; onscanok reads them
    /// when the server reply arrives, after coderead has returned.
    /// </summary>
    uint resid;
    uint rang;
    /// <summary>
    /// Last code and its tick time, used by coderead to drop repeated camera reads within 2
    /// seconds.
    /// </summary>
    string lastcode;
    int lasttime;
    public Toggle scanallticketforreservation;
    /// <summary>
    /// Deferred camera restart: Update calls qdt.Play once TickCount passes pleaseplaytime, and
    /// only when the external scanner is off.
    /// </summary>
    bool pleaseplay;
    int pleaseplaytime;
    /// <summary>
    /// Deferred torch update: Update applies settorchstat through dcc.setTorch once TickCount
    /// passes pleasesettorchtime.
    /// </summary>
    bool pleasesettorch;
    int pleasesettorchtime;
    bool settorchstat;
    public AudioSource yes;
    public AudioSource ohno;
    public AudioSource badshow;
    public AudioSource alreadyscanned;
    public AudioSource refunded;
    public TMP_Text currtime;
    public TMP_InputField fromextrenalscranncer;
    public Toggle useexternalscanner;
    /// <summary>
    /// Line counts of the external scanner field; getlastline sets nlines, and Update compares it
    /// with lastnlines to detect a newly completed line.
    /// </summary>
    int lastnlines;
    int nlines;
    public GameObject fromscannerlist;
    public TMP_Text lastscanokdetail;
    public TMP_Text stats;
    /// <summary>
    /// Reservation reload request read by Update: 0 none, 1 reload, 2 reload with the wait panel
    /// hidden. Being static, it can be set without an instance.
    /// </summary>
    public static int pleaserefreshreserve = 0;
    public DeviceCameraController dcc;
    /// <summary>
    /// Last state reported by the torch toggle; it is reapplied 500 ms after each scan result,
    /// camera restart or reservation load.
    /// </summary>
    bool lasttorchstat = false;
    /// <summary>
    /// Tick time of the next dirty-count poll, and the last counter value seen from the server.
    /// </summary>
    int lasttimegetdirtycount;
    int lastdirtycountvalue;
    public void OnDestroy()
    {
        // restore original login
        login.loginowner = saveowner;
    }
    /// <summary>
    /// Switches to the owner at the dropdown's index in pcloud.p_owners, clears the show selection
    /// and reloads everything for that owner. This relies on the dropdown options being in the same
    /// order as p_owners.
    /// </summary>
    public void onddownerchange()
    {
        // reset selected show
        currentshowid = -1;
        currentshowpos = -1;
        Dropdown dd = ddownerslist.GetComponent<Dropdown>();
        login.loginowner = pcloud.p_owners[dd.value].id;
        refresh();
    }

    private void Start()
    {
        // Saved before refresh or any owner change can alter the static value.
        saveowner = login.loginowner;
        refresh();
    }

    /// <summary>
    /// Starts the load chain shows, then rooms, then users, then fillshowdd. A negative return
    /// means no request was sent and no callback will come, so the handlers are removed at once.
    /// The camera stays stopped until a show is chosen.
    /// </summary>
    public void refresh()
    {
        cloud.OnSuccess += ongetshowsuccess;
        cloud.OnError += ongetshowerror;
        if (cloud.getshows(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetshowsuccess;
            cloud.OnError -= ongetshowerror;
        }
        qdt.Stop();
    }

    void ongetshowerror(string s)
    {
        cloud.OnSuccess -= ongetshowsuccess;
        cloud.OnError -= ongetshowerror;
    }

    /// <summary>
    /// Parses the shows and only then requests rooms; the chain ends in fillshowdd because dropdown
    /// labels need room short names.
    /// </summary>
    void ongetshowsuccess(string s)
    {
        cloud.OnSuccess -= ongetshowsuccess;
        cloud.OnError -= ongetshowerror;
        cloud.parseshows(s);

        cloud.OnSuccess += ongetroomsuccess;
        cloud.OnError += ongetroomserror;
        if (cloud.getrooms(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetroomsuccess;
            cloud.OnError -= ongetroomserror;
        }
    }

    void ongetroomserror(string s)
    {
        cloud.OnSuccess -= ongetroomsuccess;
        cloud.OnError -= ongetroomserror;
    }

    /// <summary>
    /// Rooms are parsed before users are requested, keeping a single request in flight on the
    /// shared OnSuccess/OnError events.
    /// </summary>
    void ongetroomsuccess(string s)
    {
        cloud.OnSuccess -= ongetroomsuccess;
        cloud.OnError -= ongetroomserror;
        cloud.parserooms(s);

        cloud.OnSuccess += ongetuserssuccess;
        cloud.OnError += ongetuserserror;
        if (cloud.getusers(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetuserssuccess;
            cloud.OnError -= ongetuserserror;
        }
    }

    void ongetuserserror(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
    }

    void ongetuserssuccess(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
        cloud.parseusers(s);
        fillshowdd();
    }


    /// <summary>
    /// In camera mode this shows a modal dialog. In external-scanner mode it only writes the
    /// timestamped message to the last-scan line, so there is no dialog to dismiss before Update
    /// reads the next scanner line.
    /// </summary>
    void errbox(string s)
    {
        if (!useexternalscanner.isOn)
        {
            dlg.errbox(s);
            return;
        }
        lastscanokdetail.text = DateTime.Now.ToLongTimeString() + " " + s;
    }

    public pcloud cloud;
    /// <summary>
    /// Accepts two formats. Codes that pcloud.DecryptString cannot decrypt are handled only as
    /// plain partner codes of at least 29 characters starting with PP, PB, PR or PO. Decrypted
    /// codes must start with BT2. Every handled outcome reaches fin, which stops the camera and
    /// schedules its restart 1 second later.
    /// </summary>
    public void coderead(string code)
    {
        Debug.Log("coderead1:" + code);
        // Anti-bounce applies only in camera mode. For example, the same code read at tick 10000
        // and again at 11500 gives 1500 < 2000, so the second read is dropped and the camera
        // pauses for 1 second.
        if (code == lastcode && (System.Environment.TickCount - lasttime) < 2000 && !useexternalscanner.isOn)  // anti rebond
        {
            qdt.Stop();
            pleaseplay = true;
            pleaseplaytime = System.Environment.TickCount + 1000;
            Debug.Log("codereadantirebond(droped):" + code);
            return;
        }
        Debug.Log("coderead2:" + code);
        lastcode = code;
        lasttime = System.Environment.TickCount;
        string dec = "";
        if (!pcloud.DecryptString(code, ref dec))
        {
            if (code.Length >= 29)
            {
                // Partner layout: characters 18 to 25 hold the external reservation id and
                // characters 26 to 28 hold the ticket index plus one. For example, "00001234"
                // followed by "003" gives id 1234 and index 2.
                if (code.Substring(0, 2) == "PP" || code.Substring(0, 2) == "PB" || code.Substring(0, 2) == "PR" || code.Substring(0, 2) == "PO")
                {
                    string lid = code.Substring(18, 8);
                    string lrang = code.Substring(26, 3);
                    int lresid = -1;
                    int lrang2 = -1;
                    // If parsing fails, TryParse leaves 0, so the index becomes -1 and is rejected
                    // by the range check below.
                    int.TryParse(lid, out lresid);  // on prend l'id de la resa
                    int.TryParse(lrang, out lrang2);
                    lrang2--; // retirer le sécurity pour avoir le rang
                    rang = (uint)lrang2;
                    int respos;
                    // Partner reservations are matched by a "(TREF=id)" tag inside the origin
                    // text, searched only among reservations loaded for the selected show.
                    string compare = "(TREF=" + lresid.ToString() + ")";
                    for (respos = 0; respos < cloud.p_reserves.Count; respos++)
                    {
                        if (cloud.p_reserves[respos].origin.IndexOf(compare) >= 0)
                            break;
                    }
                    if (respos == cloud.p_reserves.Count)
                    {
                        badshow.Play();
                        errbox("Réservation introuvable pour le spectacle sélectionné");
                        goto fin;
                    }
                    resid = (uint)cloud.p_reserves[respos].id;
                    // The semicolon-separated printed list defines how many tickets the
                    // reservation has; the index must fall inside it.
                    string[] printed = cloud.p_reserves[respos].printed.Split(';');
                    if (lrang2 < 0 || lrang2 >= printed.Length)
                    {
                        ohno.Play();
                        errbox("Numéro d'indice invalide pour cette réservation");
                        goto fin;
                    }
                    // contrôler remboursé ?
                    string[] refundedflags = cloud.p_reserves[respos].refunded.Split(';');
                    bool isrefunded = false;
                    if (refundedflags.Length > lrang2)
                    {
                        if (refundedflags[lrang2] == "1")
                            isrefunded = true;
                    }
                    if (isrefunded)
                    {
                        refunded.Play();
                        errbox("Ticket remboursé");                        
                        goto fin;
                    }

                    // The scanned list is padded to the printed length so that indexing by the
                    // ticket index and joining back stay in range.
                    List<string> scanned = cloud.p_reserves[respos].scanned.Split(';').ToList();
                    while (scanned.Count < printed.Length)
                        scanned.Add("");
                    // A non-empty entry means the ticket was already scanned; entries have the
                    // form "userid$date". The scanner's e-mail is shown when the user id resolves.
                    if (scanned[lrang2].Length > 0)
                    {
                        string[] quisca = scanned[(int)rang].Split('$');
                        int userid = -1;
                        int.TryParse(quisca[0], out userid);
                        int useridpos = cloud.getuserposfromid(userid);
                        if (quisca.Length >= 2 && userid >= 0 && useridpos >= 0)
                        {
                            alreadyscanned.Play();
                            errbox("Ticket valide pour ce spectacle mais déjà scanné par " + cloud.p_users[useridpos].email + " le " + quisca[1]);
                        }
                        else
                        {
                            alreadyscanned.Play();
                            errbox("Ticket valide pour ce spectacle mais déjà scanné");
                        }
                        goto fin;
                    }

                    // With the toggle on, every still-empty ticket of the reservation receives the
                    // same user and time stamp; otherwise only the scanned ticket does.
                    if (scanallticketforreservation.isOn)
                    {
                        for (int i = 0; i < scanned.Count; i++)
                        {
                            if (scanned[i].Length == 0)
                                scanned[i] = login.loginid.ToString() + "$" + System.DateTime.Now.ToString(new CultureInfo("FR-fr"));
                        }
                    }
                    else
                        scanned[(int)rang] = login.loginid.ToString() + "$" + System.DateTime.Now.ToString(new CultureInfo("FR-fr"));

                    cloud.OnError += onscanerr;
                    cloud.OnSuccess += onscanok;
                    // Sends the whole joined list for the reservation; the result arrives in
                    // onscanok or onscanerr. A negative return means nothing was sent, so the
                    // handlers are detached here.
                    if (cloud.scanned(login.loginid, (int)resid, string.Join(';', scanned),currentshowid,login.loginowner) < 0)
                    {
                        errbox("Erreur dans cloud.scanned");
                        ohno.Play();
                        cloud.OnError -= onscanerr;
                        cloud.OnSuccess -= onscanok;
                    }
                    goto fin;
                }
            }
            // Reached when decryption failed and the code is not a recognised partner code.
            ohno.Play();
            errbox("Erreur à la lecture du code");
        }
        else if (dec.Length > 3 && dec.Substring(0, 3) == "BT2")
        {
            // The BT2 payload is "resid.index" with a 1-based index; for example "BT21234.3" gives
            // reservation 1234 and ticket index 2.
            string[] fields = dec.Substring(3).Split('.');
            if (fields.Length != 2)
            {
                ohno.Play();
                errbox("Code lu invalide");
            }
            else
            if (!uint.TryParse(fields[0], out resid))
            {
                ohno.Play();
                errbox("Numéro de réservation invalide");
            }
            else if (!uint.TryParse(fields[1], out rang) || rang < 1)
            {
                ohno.Play();
                errbox("Numéro d'indice de la réservation invalide");
            }
            else
            {
                // Converted to zero-based only after index 0 has been rejected above.
                rang--;
                int respos;
                // Encrypted codes match the reservation by its own id rather than by an origin
                // tag.
                for (respos = 0; respos < cloud.p_reserves.Count; respos++)
                {
                    if (cloud.p_reserves[respos].id == resid)
                        break;
                }
                if (respos == cloud.p_reserves.Count)
                {
                    badshow.Play();
                    errbox("Réservation introuvable pour le spectacle sélectionné");
                    goto fin;
                }
                string[] printed = cloud.p_reserves[respos].printed.Split(';');
                if (rang >= printed.Length)
                {
                    ohno.Play();
                    errbox("Numéro d'indice invalide pour cette réservation");
                    goto fin;
                }

                // contrôler remboursé ?
                string[] refundedflags = cloud.p_reserves[respos].refunded.Split(';');
                if (refundedflags.Length > rang)
                {
                    if (refundedflags[rang] == "1")
                    {
                        refunded.Play();
                        errbox("Ticket remboursé");
                        goto fin;
                    }
                }

                List<string> scanned = cloud.p_reserves[respos].scanned.Split(';').ToList();
                while (scanned.Count < printed.Length)
                    scanned.Add("");
                if (scanned[(int)rang].Length > 0)
                {
                    string[] quisca = scanned[(int)rang].Split('$');
                    int userid = -1;
                    int.TryParse(quisca[0], out userid);
                    int useridpos = cloud.getuserposfromid(userid);
                    if (quisca.Length >= 2 && userid >= 0 && useridpos >= 0)
                    {
                        alreadyscanned.Play();
                        errbox("Ticket valide pour ce spectacle mais déjà scanné par " + cloud.p_users[useridpos].email + " le " + quisca[1]);
                    }
                    else
                    {
                        alreadyscanned.Play();
                        errbox("Ticket valide pour ce spectacle mais déjà scanné");
                    }
                    goto fin;
                }
                // On this path only the scanned ticket is stamped; the scan-all toggle is not
                // consulted.
                scanned[(int)rang] = login.loginid.ToString() + "$" + System.DateTime.Now.ToString(new CultureInfo("FR-fr"));
                cloud.OnError += onscanerr;
                cloud.OnSuccess += onscanok;
                if (cloud.scanned(login.loginid, (int)resid, string.Join(';', scanned), currentshowid, login.loginowner) < 0)
                {
                    errbox("Erreur dans cloud.scanned");
                    ohno.Play();
                    cloud.OnError -= onscanerr;
                    cloud.OnSuccess -= onscanok;
                }
                goto fin;
            }
        }
        else
        {
            ohno.Play();
            errbox("Code lu incohérent");
        }
        // In external-scanner mode the scheduled restart is ignored, because Update only restarts
        // the camera when that toggle is off.
        fin:
        qdt.Stop();
        pleaseplay = true;
        pleaseplaytime = System.Environment.TickCount + 1000;
    }

    /// <summary>
    /// On a failed upload the previous torch state is reapplied after 500 ms, and the error is
    /// reported.
    /// </summary>
    void onscanerr(string s)
    {
        cloud.OnError -= onscanerr;
        cloud.OnSuccess -= onscanok;
        ohno.Play();
        settorchstat = lasttorchstat;
        pleasesettorchtime = System.Environment.TickCount + 500;
        pleasesettorch = true;
        errbox("Erreur dans onscanerr: " + s);
    }
    /// <summary>
    /// Builds the success line from the time, the reservation holder's name and, when resolvable,
    /// the ticket's price label and amount. The ticket's type index from the reservation picks the
    /// entry in the selected show's prices, whose colon-separated fields must number at least six.
    /// </summary>
    void onscanok(string s)
    {
        cloud.OnError -= onscanerr;
        cloud.OnSuccess -= onscanok;
        // trouve le user
        int pos = cloud.getreserveposfromid((int)resid);
        if (pos >= 0)
        {
            lastscanokdetail.text = DateTime.Now.ToLongTimeString();
            lastscanokdetail.text += " " + cloud.p_reserves[pos].firstname + " " + cloud.p_reserves[pos].lastname + " ";
            // trouvre le type ticket
            string[] fstypes = cloud.p_reserves[pos].types.Split(';');
            if (fstypes.Length > rang)
            {
                int type = -1;
                if (int.TryParse(fstypes[rang], out type))
                {
                    string[] fsprices = cloud.p_shows[currentshowpos].prices.Split(';');
                    if (fsprices.Length > type)
                    {
                        string[] desc = fsprices[type].Split(':');
                        if (desc.Length >= 6)
                        {
                            lastscanokdetail.text += desc[0] + " " + desc[1] + "€";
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
    /// Returns the second-to-last line because each scanned code ends with a newline, leaving an
    /// empty final element. For example, "A\nB\n" splits into three parts, so nlines becomes 3 and
    /// "B" is returned. Text without a newline is returned whole with nlines 1.
    /// </summary>
    string getlastline(string s)
    {
        nlines = 0;
        if (s.Length == 0)
            return s;
        string[] lines = s.Split('\n');
        nlines = lines.Length;
        if (nlines > 1)
            return lines[nlines - 2];
        return s;
    }
    // Update is called once per frame
    void Update()
    {
        if (!useexternalscanner.isOn)
            fromscannerlist.SetActive(false);
        else
        {
            fromscannerlist.SetActive(true);
            // While a dialog awaits the user, scanner input is left unread.
            if (dlg.dlgresult != -1)  // attends que l'utilisteur clique sur un dialog error
            {                
                qdt.Stop();
                if (!fromextrenalscranncer.isFocused)
                    fromextrenalscranncer.Select();
                string line = getlastline(fromextrenalscranncer.text);
                // New input is detected by a change in line count rather than in content, so the
                // same code scanned twice in a row is still processed.
                if (lastnlines != nlines)
                {
                    Debug.Log(nlines.ToString() + "[" + line + "]");
                    lastnlines = nlines;
                    if (line.Length > 0)
                    {
                        string dec = "";
                        // Lines that neither decrypt nor start with 'P' are ignored without any
                        // message.
                        if (pcloud.DecryptString(line, ref dec) || line[0] == 'P')  // les codes partenaires sont en clair
                        {
                            coderead(line);
                        }                        
                        // After more than 10 lines the field and both counters are cleared, so the
                        // text does not keep growing.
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
        if (pleasesettorch)
        {
            if (pleasesettorchtime < System.Environment.TickCount)
            {
                pleasesettorch = false;
                dcc.setTorch(settorchstat);
            }
        }
        DateTime dt = DateTime.Now;
        // Clock shown as dd/MM/yyyy HH:mm:ss.fff.
        currtime.text = dt.Day.ToString("00") + "/" + dt.Month.ToString("00") + "/" + dt.Year.ToString("0000") + " " + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00") + "." + dt.Millisecond.ToString("000");
        if (!useexternalscanner.isOn)
        {
            if (pleaseplay)
            {
                if (pleaseplaytime < System.Environment.TickCount)
                {
                    pleaseplay = false;
                    qdt.Play();
                    settorchstat = lasttorchstat;
                    pleasesettorchtime = System.Environment.TickCount + 500;
                    pleasesettorch = true;
                }
            }
        }
        // regarde si on doit rafraichir les réservations
        if (pleaserefreshreserve != 0)
        {
            // The reload waits until cloud.currequest is zero; a value of 2 asks for the wait
            // panel to be hidden.
            if (cloud.currequest == 0)
            {
                bool silent = false;
                if (pleaserefreshreserve == 2)
                    silent = true;
                pleaserefreshreserve = 0;
                refreshreserve(silent);
            }
        }

        // Polling runs only once a show with a positive id is selected; the callbacks push the
        // next poll 1 second later.
        if (currentshowid > 0)
        {
            if (System.Environment.TickCount >= lasttimegetdirtycount)
            {
                cloud.OnSuccess3 += ongetshowdirtycountok;
                cloud.OnError3 += ongetshowdirtycounterr;
                if (cloud.getshowdirtycount(login.loginowner, currentshowid) < 0)
                {
                    cloud.OnSuccess3 -= ongetshowdirtycountok;
                    cloud.OnError3 -= ongetshowdirtycounterr;
                }
            }
        }
    }


    int currentshowid = -1;
    int currentshowpos = -1;
    public Dropdown showdd;
    List<int> ddindexs;
    // an event happen when the user change the dropdown of the shows
    public void selectedshowchange()
    {
        // Option 0 is the placeholder. Other options map through ddindexs to positions in p_shows,
        // because the list is filtered and sorted.
        if (showdd.value <= 0)  // first row is static
        {
            qdt.Stop();
            return;
        }
        currentshowid = cloud.p_shows[ddindexs[showdd.value - 1]].id;
        currentshowpos = ddindexs[showdd.value - 1];
        // The reservation load is deferred to Update, which waits for any pending request to
        // finish.
        pleaserefreshreserve = 1;
    }


    /// <summary>
    /// When asked, it increments cloud.hidewaitpanel before the request so the wait panel stays
    /// hidden for this reload.
    /// </summary>
    void refreshreserve(bool hidewaitpanel)
    {
        cloud.OnError += ongetreserveerror;
        cloud.OnSuccess += ongetreservesuccess;
        if (hidewaitpanel)
            cloud.hidewaitpanel++;
        if (cloud.getreserves(currentshowid, login.loginowner) < 0)
        {
            cloud.OnError -= ongetreserveerror;
            cloud.OnSuccess -= ongetreservesuccess;
        }
    }

    void ongetreserveerror(string s)
    {
        cloud.OnError -= ongetreserveerror;
        cloud.OnSuccess -= ongetreservesuccess;
    }
    /// <summary>
    /// Computes statistics after parsing. Only tickets whose price type has "0" in its third field
    /// are counted, and refunded tickets are excluded. total counts such tickets whose printed
    /// entry is not "0", and nscanned counts those with a non-empty scan entry. For example, 3 of 8
    /// gives "3/8 scannés (37.50%)". Camera scanning then resumes.
    /// </summary>
    void ongetreservesuccess(string s)
    {
        cloud.OnError -= ongetreserveerror;
        cloud.OnSuccess -= ongetreservesuccess;
        cloud.parsereserves(s);
        int i;

        int total = 0;
        int nscanned = 0;

        string[] fsprices = cloud.p_shows[currentshowpos].prices.Split(';');
        for (i = 0; i < cloud.p_reserves.Count; i++)
        {
            string[] fstypes = cloud.p_reserves[i].types.Split(';');
            string[] fsprinted = cloud.p_reserves[i].printed.Split(';');
            string[] fscanned = cloud.p_reserves[i].scanned.Split(';');
            string[] fsrefunded = cloud.p_reserves[i].refunded.Split(';');
            for (int j = 0; j < fsprinted.Length; j++)
            {
                int type = -1;
                int.TryParse(fstypes[j], out type);
                if (type >= 0 && type < fsprices.Length)
                {
                    string[] fields = fsprices[type].Split(':');
                    if (fields[2] == "0") // les contrepaties compte pas
                    {
                        // pas si remboursé non plus
                        if (fsrefunded.Length <= j || fsrefunded[j] != "1")
                        {
                            if (fsprinted[j] != "0")
                                total++;
                            if (fscanned.Length > j && fscanned[j].Length > 0)
                                nscanned++;
                        }
                    }
                }
            }
        }

        // With no countable tickets the percentage is 0, avoiding a division by zero.
        float per = total == 0 ? 0 : (float)nscanned / total;
        per *= 100;
        stats.text = nscanned.ToString() + "/" + total.ToString() + " scannés (" + per.ToString("0.00") + "%)";
        qdt.Play();
        settorchstat = lasttorchstat;
        pleasesettorchtime = System.Environment.TickCount + 500;
        pleasesettorch = true;
    }

    public void onback()
    {
        // Leaving is allowed only when no dialog is pending; the saved owner is restored before
        // scene 1 loads.
        if (dlg.dlgresult != -1)  // attends que l'utilisteur clique sur un dialog error
        {
            qdt.Stop();
            login.loginowner = saveowner;
            SceneManager.LoadScene(1);
        }
    }
    /// <summary>
    /// Linear lookup of a room by id, returning "??" when the room is absent.
    /// </summary>
    string getroomshortname(int id)
    {
        int i;
        int roompos = -1;
        for (i = 0; i < cloud.p_rooms.Count; i++)
        {
            if (id == cloud.p_rooms[i].id)
            {
                roompos = i;
                break;
            }
        }
        if (roompos >= 0 && cloud.p_rooms.Count > roompos)
            return cloud.p_rooms[roompos].shortname;
        return "??";
    }
    /// <summary>
    /// Lists shows starting no earlier than 180 minutes ago, labelled "date room name" with the
    /// date in fr-FR format. ddindexs records each option's p_shows position and is sorted in step
    /// with the options. The placeholder is inserted at 0 afterwards, so option n maps to
    /// ddindexs[n-1].
    /// </summary>
    public void fillshowdd()
    {
        ddindexs = new List<int>();
        showdd.options = new List<Dropdown.OptionData>();
        int i;
        Dropdown.OptionData oc;
        // For example, at 20:00 a show at 17:30 is kept and one at 16:59 is skipped.
        DateTime limit = DateTime.Now + new System.TimeSpan(0, -180, 0);
        for (i = 0; i < cloud.p_shows.Count; i++)
        {
            if (cloud.p_shows[i].dt < limit)
                continue;
            string roomname = getroomshortname(cloud.p_shows[i].room);
            oc = new Dropdown.OptionData(cloud.p_shows[i].dt.ToString(new System.Globalization.CultureInfo("fr-FR")) + " " + roomname + " " + cloud.p_shows[i].showname);
            showdd.options.Add(oc);
            ddindexs.Add(i);
        }
        sortdd();
        oc = new Dropdown.OptionData("Choisissez un spectacle...");
        showdd.options.Insert(0, oc);
        showdd.captionText.text = "Choisissez un spectacle...";
        showdd.value = 0;
    }

    /// <summary>
    /// Repeatedly swaps the first adjacent out-of-order pair and restarts from the top until none
    /// remain. It parses the first two space-separated tokens of each label as "dd/MM/yyyy
    /// HH:mm:ss", the fr-FR format that fillshowdd writes.
    /// </summary>
    void sortdd()
    {
        // faire un sort sur la date string dd/MM/yyyy HH:MM
    retry:
        for (int i = 0; i < showdd.options.Count - 1; i++)
        {
            Dropdown.OptionData r1 = showdd.options[i];
            Dropdown.OptionData r2 = showdd.options[i + 1];
            string s1 = r1.text;
            string s2 = r2.text;
            string[] fields1 = s1.Split(' ');
            string[] fields2 = s2.Split(' ');
            if (fields1.Length >= 2 && fields2.Length >= 2)
            {
                DateTime d1 = System.DateTime.ParseExact(fields1[0] + " " + fields1[1], "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                DateTime d2 = System.DateTime.ParseExact(fields2[0] + " " + fields2[1], "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                if (d1 > d2)
                {
                    // Only the texts are swapped, together with their ddindexs entries, so labels
                    // and show positions stay paired.
                    showdd.options[i].text = s2;
                    showdd.options[i + 1].text = s1;
                    int buf = ddindexs[i];
                    ddindexs[i] = ddindexs[i + 1];
                    ddindexs[i + 1] = buf;
                    goto retry;
                }
            }
        }
    }

    /// <summary>
    /// The reply has the form "count*other" and only the count is used. When the count changes, a
    /// reload is requested: visible (1) if the previous value was -1, otherwise silent (2). The
    /// next poll follows 1 second later.
    /// </summary>
    void ongetshowdirtycountok(string s)
    {
        cloud.OnSuccess3 -= ongetshowdirtycountok;
        cloud.OnError3 -= ongetshowdirtycounterr;
        string[] fs = s.Split('*');
        if (fs.Length == 2)
        {
            int nv = 0;
            if (int.TryParse(fs[0], out nv))
            {
                if (nv != lastdirtycountvalue)
                {
                    if (lastdirtycountvalue == -1)
                        pleaserefreshreserve = 1;
                    else
                        pleaserefreshreserve = 2;
                    lastdirtycountvalue = nv;
                }
            }
        }
        lasttimegetdirtycount = System.Environment.TickCount + 1000;
    }

    void ongetshowdirtycounterr(string s)
    {
        cloud.OnSuccess3 -= ongetshowdirtycountok;
        cloud.OnError3 -= ongetshowdirtycounterr;
        // Failures still schedule the next poll 1 second later, so polling continues.
        lasttimegetdirtycount = System.Environment.TickCount + 1000;
        Debug.LogError("ongetshowdirtycounterr " + s);
    }

    /// <summary>
    /// Records the torch toggle state, which the deferred torch logic reapplies after scans.
    /// </summary>
    public void ontorchchange(bool stat)
    {
        lasttorchstat = stat;
    }
}
