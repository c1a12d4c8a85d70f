/*
 * Builds text reports in a Unity scene from data fetched through a shared pcloud instance. The
 * reports are filtered by show name, by room short name and by start and end dates typed in fr-FR
 * format. A call to refresh only arms a flag; Update starts the dorefresh coroutine once a second
 * has passed and no run is active. dorefresh fetches several lists in sequence, each through a
 * handler pair attached to cloud.OnSuccess and cloud.OnError that sets a 0/1/-1 status field and
 * detaches itself. The dropdown value then selects one report: transactions, per-day counts,
 * per-person pay lines with contract generation, payment-method totals, or ticket and TVA totals
 * built by showstatforthesereservesposs. All output goes into the results field as TextMeshPro
 * rich text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using TMPro;
using UnityEngine.UI;
using System.Security.Cryptography;
using Image = UnityEngine.UI.Image;
using System.Globalization;
using static pcloud;
using UnityEngine.SceneManagement;
using System.Net.Mime;
using System.Security.Policy;
using System.Linq;

/// <summary>
/// Holds the inspector-assigned UI references and the state of one refresh run. Fetched records
/// live in the pcloud lists, and cloud.p_reserves is replaced with an empty list at the start of
/// each report run that needs reservations.
/// </summary>
public class stats2 : MonoBehaviour
{

    /// <summary>
    /// Receives all report output, including color tags. Some reports overwrite it before writing
    /// and others append to the "En cours..." text set at the start of a run.
    /// </summary>
    public TMP_InputField results;
    /// <summary>
    /// Case-insensitive substring filter on show names, using the current culture. An empty field
    /// disables it.
    /// </summary>
    public InputField showfilter;
    /// <summary>
    /// Case-insensitive substring filter on the room short name of each show. An empty field
    /// disables it.
    /// </summary>
    public InputField roomfilter;
    /// <summary>
    /// Parsed with the fr-FR culture. When it is empty the lower bound becomes DateTime.MinValue,
    /// and every date passes that bound.
    /// </summary>
    public InputField startdatefilter;
    /// <summary>
    /// Parsed with the fr-FR culture. When it is empty the upper bound becomes DateTime.MaxValue.
    /// </summary>
    public InputField enddatefilter;
    /// <summary>
    /// Its integer value selects the report inside dorefresh. Value 3 lists transactions and value
    /// 7 gives per-day counts; both take their own early-exit paths. Value 0 ends with no result,
    /// and the remaining values share the batched reservation fetch.
    /// </summary>
    public TMP_Dropdown type;

    /// <summary>
    /// Set by refresh and cleared by Update when a run starts. Together with pleaserefreshtime it
    /// delays a run by just over a second and folds repeated requests into one.
    /// </summary>
    bool pleaserefresh=false;
    /// <summary>
    /// Environment.TickCount in milliseconds at the most recent refresh request.
    /// </summary>
    int pleaserefreshtime = 0;
     


    /// <summary>
    /// True while a dorefresh coroutine runs, and Update starts no new run until it is cleared.
    /// Every yield break in dorefresh, and its normal end, resets it first.
    /// </summary>
    bool inrefresh = false;

    /// <summary>
    /// Every fetch, parse and id-to-position lookup goes through this object, and its p_ lists hold
    /// the fetched shows, rooms, users, reservations, payment methods and journal entries.
    /// </summary>
    public pcloud cloud;
    /// <summary>
    /// Prefills the filters with today's whole day, 00:00:00 to 23:59:59, formatted in fr-FR so
    /// that dorefresh parses them back with the same culture. It then requests a first run. Nothing
    /// happens when startdatefilter is unassigned, and enddatefilter is used without a check of its
    /// own.
    /// </summary>
    void Start()
    {
        if (startdatefilter != null)
        {
            DateTime d = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);


            startdatefilter.text = d.ToString(new CultureInfo("fr-FR"));

            d = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            enddatefilter.text = d.ToString(new CultureInfo("fr-FR"));

            refresh();
        }

    }

    /// <summary>
    /// Status of each asynchronous fetch: 0 while waiting, 1 after the success handler parsed the
    /// reply, -1 after the error handler ran. dorefresh resets a status to 0 before each request
    /// and waits until it becomes non-zero.
    /// </summary>
    int getshowok = 0;
    int getresok = 0;
    int getroomsok = 0;
    int getpeoplesok = 0;
    int getscok = 0;
    /// <summary>
    /// Success handler for the show list. It detaches both handlers before parsing so that replies
    /// to the next request in dorefresh are not routed here. It then sorts the parsed shows with
    /// sortshowbydate and signals success.
    /// </summary>
    public void ongsok(string s)
    {
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;

        cloud.parseshows(s);
        cloud.sortshowbydate();
        getshowok = 1;

    }
    /// <summary>
    /// Error handler for the show list. It detaches the same pair as ongsok so that neither stays
    /// subscribed, and the -1 makes dorefresh stop with an error message.
    /// </summary>
    public void ongserr(string s)
    {
        Debug.LogError("ongserr:" + s);
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        getshowok = -1;
    }
    /// <summary>
    /// Success handler for reservation replies, calling parsereserves with true. The batched path
    /// in dorefresh attaches it again before every getreserves2 request, because it detaches itself
    /// after each reply.
    /// </summary>
    public void ongrok(string s)
    {
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        cloud.parsereserves(s, true);
        getresok = 1;

    }
    /// <summary>
    /// Error handler for reservation requests. A -1 here skips every report built from
    /// reservations.
    /// </summary>
    public void ongrerr(string s)
    {
        Debug.LogError("ongrerr: " + s);
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        getresok = -1;
    }

    /// <summary>
    /// Success handler for the room list, which the room filter, fullshowname and the contract
    /// locations rely on.
    /// </summary>
    public void ongrook(string s)
    {
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        cloud.parserooms(s);
        getroomsok = 1;

    }
    /// <summary>
    /// Error handler for the room list. dorefresh stops with a message when it sets -1.
    /// </summary>
    public void ongroerr(string s)
    {
        Debug.LogError("ongroerr:" + s);
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        getroomsok = -1;
    }
    /// <summary>
    /// Success handler for the list requested by getsc, parsed with parsesc. This is the first
    /// fetch of every run.
    /// </summary>
    public void ongscok(string s)
    {
        cloud.OnSuccess -= ongscok;
        cloud.OnError -= ongscerr;
        cloud.parsesc(s);
        getscok = 1;

    }
    /// <summary>
    /// Error handler for the getsc request. It aborts the run before any other list is fetched.
    /// </summary>
    public void ongscerr(string s)
    {
        Debug.LogError("ongscerr:" + s);
        cloud.OnSuccess -= ongscok;
        cloud.OnError -= ongscerr;
        getscok = -1;
    }
    /// <summary>
    /// Status of the payment-method fetch, which only report type 2 uses. It follows the same
    /// 0/1/-1 convention.
    /// </summary>
    int getpmok = 0;
    /// <summary>
    /// Parses the reply into cloud.p_pms, the list that report type 2 searches by id to attribute
    /// each payment amount.
    /// </summary>
    public void ongpmok(string s)
    {
        cloud.parsepms(s);
        cloud.OnSuccess -= ongpmok;
        cloud.OnError -= ongpmerr;
        getpmok = 1;
    }
    /// <summary>
    /// Error handler for the payment-method fetch. Report type 2 then prints no payment totals.
    /// </summary>
    public void ongpmerr(string s)
    {
        Debug.LogError("ongpmerr:" + s);
        cloud.OnSuccess -= ongpmok;
        cloud.OnError -= ongpmerr;
        getpmok = -1;
    }
    /// <summary>
    /// Success handler for the user list, which the per-person reports and the contract checks
    /// index through getuserposfromid.
    /// </summary>
    public void ongpok(string s)
    {
        cloud.parseusers(s);
        cloud.OnSuccess -= ongpok;
        cloud.OnError -= ongperr;
        getpeoplesok = 1;

    }
    /// <summary>
    /// Error handler for the user list. dorefresh stops with a message when it sets -1.
    /// </summary>
    public void ongperr(string s)
    {
        Debug.LogError("ongperr:" + s);
        cloud.OnSuccess -= ongpok;
        cloud.OnError -= ongperr;
        getpeoplesok = -1;
    }

 



    /// <summary>
    /// Status of the transaction fetch for report type 3, following the same 0/1/-1 convention.
    /// </summary>
    int gettok = 0;
    /// <summary>
    /// Parses the reply with parsejournaux into cloud.p_journaux, which report type 3 lists with a
    /// date filter.
    /// </summary>
    public void ongtook(string s)
    {
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        cloud.parsejournaux(s);
        gettok = 1;

    }
    /// <summary>
    /// Error handler for the transaction fetch. Report type 3 then prints its red error lines.
    /// </summary>
    public void ongtoerr(string s)
    {
        Debug.LogError("ongtoerr:" + s);
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        gettok = -1;
    }


    /// <summary>
    /// Returns s cut or right-padded with spaces to exactly length characters, so the type 8 and 9
    /// rows line up in columns. For example, padded("abc", 5) gives "abc  " and padded("abcdef", 3)
    /// gives "abc".
    /// </summary>
    string padded(string s, int length)
    {
        if (s.Length > length)
            return s.Substring(0, length);
        while (s.Length < length)
            s += " ";
        return s;
    }

    /// <summary>
    /// Hidden at the start of every dorefresh run; nothing in this class makes it visible again.
    /// </summary>
    public GameObject suivicaisse;

    public GameObject validatecaisse;

    /// <summary>
    /// Runs one refresh in order: it parses the date filters, then fetches the getsc list, rooms,
    /// users and shows, stopping with a message if any fetch fails. It then builds the report
    /// chosen by type.value. Each fetch must finish before the next one starts because every step
    /// waits on its own status field, and shared data is read from cloud afterwards.
    /// </summary>
    IEnumerator dorefresh()
    {
        suivicaisse.SetActive(false);
        validatecaisse.SetActive(false);
        DateTime startdate = DateTime.MinValue;
        // An empty field leaves startdate at MinValue. Report type 7 tests for that value to
        // decide that no start filter was given.
        if (startdatefilter.text.Length > 0)
            try
            {
                // A parse failure writes a message and ends the run. inrefresh is cleared first,
                // since Update would otherwise never start another refresh.
                startdate = DateTime.Parse(startdatefilter.text, new CultureInfo("fr-FR"));
            }
            catch (Exception e)
            {
                results.text = "Date de début invalide";
                inrefresh = false;
                yield break;
            }
        // MaxValue stands for no end filter. Report type 7 tests for that value and replaces it
        // with the latest reservation date.
        DateTime enddate = DateTime.MaxValue;
        if (enddatefilter.text.Length > 0)
            try
            {
                enddate = DateTime.Parse(enddatefilter.text, new CultureInfo("fr-FR"));
            }
            catch (Exception e)
            {
                results.text = "Date de fin invalide";
                inrefresh = false;
                yield break;
            }
        // Replaces the previous report while the fetches run. Reports 2 and the ticket reports
        // overwrite it later, while the others append after it.
        results.text = "En cours...";

        // Handlers are attached and the status reset before the request is made, so a reply that
        // comes in quickly is still caught.
        cloud.OnSuccess += ongscok;
        cloud.OnError += ongscerr;
        getscok = 0;
       
        // WaitUntil evaluates its lambda every frame, so getsc is called again each frame until it
        // returns a non-negative value. The second wait then holds until ongscok or ongscerr
        // changes getscok.
        yield return new WaitUntil(() => cloud.getsc(login.loginowner) >= 0);
        yield return new WaitUntil(() => getscok != 0);
        if (getscok < 0)
        {
            results.text = "Erreur à la récupération de la liste de suivi caisse";
            Debug.LogError("Erreur à la récupération de la liste de suivi caisse");
            inrefresh = false;
            yield break;
        }

        cloud.OnSuccess += ongrook;
        cloud.OnError += ongroerr;
        getroomsok = 0;
        // The same two-step wait: getrooms is retried until it returns a non-negative value, then
        // the wait lasts until the room handlers set getroomsok.
        yield return new WaitUntil(() => cloud.getrooms(login.loginowner, true) >= 0);
        yield return new WaitUntil(() => getroomsok != 0);
        if (getroomsok < 0)
        {
            results.text = "Erreur à la récupération de la liste des salles";
            Debug.LogError("Erreur à la récupération de la liste des salles");
            inrefresh = false;
            yield break;
        }
        cloud.OnSuccess += ongpok;
        cloud.OnError += ongperr;
        getpeoplesok = 0;
        yield return new WaitUntil(() => cloud.getusers(login.loginowner) >= 0);
        yield return new WaitUntil(() => getpeoplesok != 0);
        if (getpeoplesok < 0)
        {
            results.text = "Erreur à la récupération de la liste des équipiers";
            Debug.LogError("Erreur à la récupération de la liste des équipiers");
            inrefresh = false;
            yield break;
        }
        // Shows are fetched last, after rooms and users, so that the filters below can look up the
        // room of each show.
        cloud.OnSuccess += ongsok;
        cloud.OnError += ongserr;
        getshowok = 0;
        yield return new WaitUntil(() => cloud.getshows(login.loginowner, true) >= 0);
        yield return new WaitUntil(() => getshowok != 0);
        if (getshowok < 0)
        {
            results.text = "Erreur à la récupération de la liste des spectacles";
            Debug.LogError("Erreur à la récupération de la liste des spectacles");
            inrefresh = false;
            yield break;
        }
        // Report type 3 needs no reservations. It fetches the transaction list, prints it and
        // returns before the show selection below.
        if (type.value == 3)
        {
            cloud.OnSuccess += ongtook;
            cloud.OnError += ongtoerr;
            gettok = 0;
            yield return new WaitUntil(() => cloud.gettransactions(login.loginowner, true) >= 0);
            yield return new WaitUntil(() => gettok != 0);
            if (gettok < 0)
            {
                results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
                Debug.LogError("Erreur à la récupération de la liste des transactions");
                results.text += "\n<color=#ff0000ff>Terminé avec erreur</color>";
            }
            else
            {
                // Appends each transaction whose timestamp lies within [startdate, enddate], both
                // ends included. With empty filters the bounds are MinValue and MaxValue, so every
                // entry passes.
                for (int k = 0; k < cloud.p_journaux.Count; k++)
                {
                    if ((cloud.p_journaux[k].timestamp < startdate) || (cloud.p_journaux[k].timestamp > enddate))
                        continue;
                    results.text += "\nid=" + cloud.p_journaux[k].id + " date&heure=" + cloud.p_journaux[k].timestamp.ToString(new CultureInfo("fr-FR")) + " ht=" + cloud.p_journaux[k].ht + " %tva=" + cloud.p_journaux[k].ttva + " tva=" + cloud.p_journaux[k].tva + " ttc=" + cloud.p_journaux[k].ttc + " paiement=" + cloud.p_journaux[k].mp + " spectacle=" + cloud.p_journaux[k].spectacle + " raison=" + cloud.p_journaux[k].reason;
                }


            }
            inrefresh = false;
            yield break;
        }
        // Parallel lists of the selected shows: positions in cloud.p_shows and ids. showidss is
        // also used to skip a show id already taken.
        List<int> showposs = new List<int>();
        List<int> showidss = new List<int>();


        // Filter text sent to getreserves2, built as "showid IN (12,15,18)" from the selected ids.
        string showids = "";


        // Totals summed over all selected shows, or over all days for type 7, and printed in the
        // summary block at the end.
        double bigtotalafacturer = 0;
        double bigtotalht = 0;
        double bigtotalttc = 0, bigtotaltva = 0;
        double bigtotaldroitsdauteur = 0;
        double bigtotalastpcnv = 0;
        int bigtotalnbplaces = 0;
        // Parallel lists: bigtotalttvas holds each distinct TVA rate once, and bigtotaltvas holds
        // the TVA amount summed for that rate at the same index.
        List<double> bigtotalttvas = new List<double>();
        List<double> bigtotaltvas = new List<double>();
        int i, j;

        // Report type 7 gives, for each calendar day, the TTC amount and the place count of the
        // reservations dated on that day. All matching shows are requested at once.
        if (type.value == 7)
        {
            // Sets a one-day window on the start filter's date. With an empty start filter,
            // startdate is MinValue and the window is replaced below by the earliest reservation's
            // day.
            DateTime startcountdate = new DateTime(startdate.Year, startdate.Month, startdate.Day, 0, 0, 0);
            DateTime endcountdate = new DateTime(startdate.Year, startdate.Month, startdate.Day, 23, 59, 59);

            showids = "";
            // Unlike the batched path, shows are not filtered by their own date here. Dates apply
            // to reservations, and all selected ids go into one request.
            for (i = 0; i < cloud.p_shows.Count; i++)
            {
                if (showfilter.text.Length > 0)
                {
                    if (!(cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                        continue;
                }
                if (roomfilter.text.Length > 0)
                {
                    // The show's room id is mapped to a position in cloud.p_rooms so that its
                    // short name can be matched against the room filter.
                    if (!(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                        continue;
                }


                showidss.Add(cloud.p_shows[i].id);
                showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));
                if (showids.Length == 0)
                    showids = "showid IN (";
                else
                    showids += ",";
                showids += cloud.p_shows[i].id.ToString();

            }
            // No show passed the name and room filters, so no reservation request is made.
            if (showidss.Count == 0)
            {
                results.text += "\nAucun résultat!";
                inrefresh = false;
                yield break;
            }
            showids += ")";


            // Emptied before the request so that only reservations fetched in this run are
            // counted.
            cloud.p_reserves = new List<p_reserve>();
            cloud.OnSuccess += ongrok;
            cloud.OnError += ongrerr;
            getresok = 0;
            yield return new WaitUntil(() => cloud.getreserves2(showids, login.loginowner, true) >= 0);
            yield return new WaitUntil(() => getresok != 0);

            if (getresok < 0)
            {
                Debug.LogError("Erreur à la récupération de la liste des réservations");

            }
            else
            {
                // DefaultIfEmpty keeps Min and Max from throwing when no reservation came back;
                // the current time is used instead.
                DateTime[] dates = cloud.p_reserves.Select(r => r.date).DefaultIfEmpty(DateTime.Now).ToArray();
                // Example: with reservations on 3 and 5 March and both filters empty, the first
                // window is 3 March 00:00:00 to 23:59:59. The end bound becomes one second after
                // the latest reservation.
                if (startdate == DateTime.MinValue)
                {
                    startcountdate = dates.Min().Date;
                    endcountdate = startcountdate + new TimeSpan(23, 59, 59);
                }
                if (enddate == DateTime.MaxValue)
                    enddate = dates.Max().AddSeconds(1);

                // Steps one day at a time. Each pass collects reservations dated within
                // [startcountdate, endcountdate], prints that day's totals and then moves both
                // bounds forward by 24 hours. Days without reservations still print a zero line.
                while (startcountdate < enddate)
                {
                    int nb = 0;
                    double totalttc = 0;
                    int i2, j2;
                    List<int> reserveposs = new List<int>();
                    List<uint> totalnbs = new List<uint>();
                    List<double> totalamounts = new List<double>();

                    // showstatforthesereservesposs adds counts and amounts into these lists by
                    // category index, so they need an entry for each category the reservations
                    // use.
                    for (j2 = 0; j2 < 3; j2++)
                    {
                        totalamounts.Add(0);
                        totalnbs.Add(0);
                    }
                    // The category list of the first show in cloud.p_shows is used as catandcaps
                    // for every day.
                    string[] catandcaps = reservelist.getcapacity(cloud, cloud.p_shows[0].id).Split(';');
                    for (i2 = 0; i2 < cloud.p_reserves.Count; i2++)
                    {
                        if (cloud.p_reserves[i2].date < startcountdate)
                            continue;
                        if (cloud.p_reserves[i2].date > endcountdate)
                            continue;
                        reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[i2].id));
                    }
                    double retouttva = 0, retoutttc = 0, retafacturerpartage50 = 0, retouttht = 0, retmontantdroitdauteur = 0, retmontantastpcnv = 0;

                    if (reserveposs.Count > 0)
                    {
                        // Only retoutttc and the counts added to totalnbs are used here. The
                        // returned text is discarded, and with no droits or astpcnv those totals
                        // stay zero.
                        showstatforthesereservesposs(ref bigtotalttvas, ref bigtotaltvas, out retouttva, out retoutttc, out retafacturerpartage50, out retouttht, reserveposs, ref totalnbs, ref totalamounts, catandcaps, out retmontantdroitdauteur, out retmontantastpcnv, false, 0, 0);
                    }

                    totalttc+=retoutttc;
                    // The count of the first category is used as the day's number of places.
                    nb += (int)totalnbs[0];

                    bigtotalttc += totalttc;
                    bigtotalnbplaces += nb;

                    if (type.value != 10 && type.value != 11)
                    {
                        results.text += "\n<color=black>" + startcountdate.ToString("D");
                        results.text += " Montant TTC=" + totalttc.ToString() + ", Nb places=" + nb.ToString();
                        results.text += "</color>";
                    }
                    startcountdate += new TimeSpan(24, 0, 0);
                    endcountdate += new TimeSpan(24, 0, 0);
                }
                if (type.value != 10 && type.value != 11)
                {
                    results.text += "\n<color=blue>Total: ";
                    results.text += " Montant TTC=" + bigtotalttc.ToString() + ", Nb places=" + bigtotalnbplaces.ToString();
                    results.text += "</color>";
                }

            }
            inrefresh = false;
            yield break;
        }


        // One entry per person paid with paytype 2, 6 or 7, filled during report types 8 and 9.
        // Report type 9 turns each entry into a contract document.
        List<contrat> contrats = new List<contrat>();

        cloud.p_reserves = new List<p_reserve>();
        // Show ids are sent in batches of at most 20 per getreserves2 request. With 45 selected
        // shows, two requests go out inside the loop, and the remaining 5 ids are sent after it.
        uint maxshowperrequest=20;

       
        uint nbshowperrequest=0;

        for (i = 0; i < cloud.p_shows.Count; i++)
        {
            // Values outside the listed set skip the date and status tests; 3 and 7 have already
            // returned. For the listed values, a show must lie within [startdate, enddate]. Type
            // 13 also requires "cachet" in the show's status, and type 14 requires that it be
            // absent.
            if (!(type.value == 0 || type.value == 1 || type.value == 2 || type.value == 4 || type.value == 5 || type.value == 6 || type.value == 8 || type.value == 9 || type.value == 10 || type.value == 11 || type.value==12 || type.value==13 || type.value==14) || ((type.value != 13 || cloud.p_shows[i].status.IndexOf("cachet") >= 0) && (type.value != 14 || cloud.p_shows[i].status.IndexOf("cachet") < 0) && !((cloud.p_shows[i].dt < startdate) || (cloud.p_shows[i].dt > enddate))))
            {
                if (showfilter.text.Length > 0)
                {
                    if (!(cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                        continue;
                }
                if (roomfilter.text.Length > 0)
                {
                    if (!(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                        continue;
                }
                // Skips ids already selected, so a show listed twice in cloud.p_shows is requested
                // only once.
                if (showidss.Contains(cloud.p_shows[i].id))
                    continue;

                showidss.Add(cloud.p_shows[i].id);
                showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));
                if (showids.Length == 0)
                    showids = "showid IN (";
                else
                    showids += ",";
                showids += cloud.p_shows[i].id.ToString();

                // When the 20th id is added, the list is closed and sent. The coroutine waits for
                // the reply, and then the counter and text restart for the next batch.
                if (++nbshowperrequest >= maxshowperrequest)
                {
                    showids += ")";
                    cloud.OnSuccess += ongrok;
                    cloud.OnError += ongrerr;
                    getresok = 0;
                    yield return new WaitUntil(() => cloud.getreserves2(showids, login.loginowner, true) >= 0);
                    yield return new WaitUntil(() => getresok != 0);

                    // On a failed batch the loop stops. showids is cleared so that no final
                    // request is sent, and getresok stays -1, which skips every report below.
                    if (getresok < 0)
                    {
                        Debug.LogError("Erreur à la récupération de la liste des réservations");
                        showids = "";
                        break;
                    }
                   
                    nbshowperrequest = 0;
                    showids = "";
                }
            }
        }
        // Type 0 ends here after fetching, as does any run in which no show passed the filters.
        if (type.value == 0 || showidss.Count == 0)
        {
            results.text += "\nAucun résultat!";
            inrefresh = false;
            yield break;
        }

       
        // Sends the ids left over after the last full batch. When the count was an exact multiple
        // of 20, showids is empty and the status of the last batch is kept.
        if (showids.Length > 0)
        {
            showids += ")";
            cloud.OnSuccess += ongrok;
            cloud.OnError += ongrerr;
            getresok = 0;
            yield return new WaitUntil(() => cloud.getreserves2(showids, login.loginowner, true) >= 0);
            yield return new WaitUntil(() => getresok != 0);
        }


        if (getresok < 0)
        {
            Debug.LogError("Erreur à la récupération de la liste des réservations");

        }
        else
        {

            // Types 4, 8 and 9 list, for each person, the selected shows they appear in. Type 4
            // shows the pay terms, while types 8 and 9 give aligned columns with hours and also
            // fill contrats.
            if (type.value == 4 || type.value == 8 || type.value == 9)
            {
                List<int> peopleids = new List<int>();
                List<int> otherids = new List<int>();

                // The first pass collects distinct person ids in order of first appearance. Each
                // ';'-separated entry of peoples is "id:paytype:amount:..." with at least five ':'
                // fields. Entries with an unknown person, a non-numeric field or a paytype outside
                // 0, 1, 2, 4, 5, 6 and 7 are skipped.
                for (i = 0; i < showposs.Count; i++)
                {
                    int showpos = showposs[i];
                    if (cloud.p_shows[showpos].peoples.Length <= 0)
                        continue;
                    string[] peoples = cloud.p_shows[showpos].peoples.Split(';');
                    foreach (string people in peoples)
                    {
                        string[] fields = people.Split(':');
                        if (fields.Length < 5)
                            continue;
                        int pid;
                        if (!int.TryParse(fields[0], out pid))
                            continue;



                       
                        int peoplepos = cloud.getuserposfromid(pid);


                        if (peoplepos < 0 || peoplepos >= cloud.p_users.Count)
                            continue;
                        int paytype;
                        if (!int.TryParse(fields[1], out paytype))
                            continue;



                        if (paytype != 0 && paytype != 1 && paytype != 2 && paytype != 4 && paytype != 5 && paytype != 6 && paytype!=7)
                            continue;
                        if (!peopleids.Contains(pid))
                            peopleids.Add(pid);

                    }
                }

                // The second pass rescans every selected show for each person and handles only the
                // entries whose id matches, so output is grouped by person.
                for (j = 0; j < peopleids.Count; j++)
                {
                    double totalheures = 0;
                    double totalcachets = 0;
                    // Tracks the date of the last paytype 6 show counted for this person. It is
                    // reset for each person.
                    int currentday = -1, currentmonth = -1, currentyear = -1;
                    int peoplepos = cloud.getuserposfromid(peopleids[j]);
                    // The numbering starts at 1. Types 8 and 9 print the name without color tags.
                    if(type.value==8 || type.value==9)
                        results.text += "\n\n"+(j+1)+" " + cloud.p_users[peoplepos].firstname + " " + cloud.p_users[peoplepos].lastname;
                    else
                        results.text += ("\n\n<color=black>" + (j+1) + " " + cloud.p_users[peoplepos].firstname + " " + cloud.p_users[peoplepos].lastname + "</color>");

                    for (i = 0; i < showposs.Count; i++)
                    {
                        int showpos = showposs[i];
                        if (cloud.p_shows[showpos].peoples.Length <= 0)
                            continue;
                        string[] peoples = cloud.p_shows[showpos].peoples.Split(';');
                        foreach (string people in peoples)
                        {
                            string[] fields = people.Split(':');
                            if (fields.Length < 5)
                                continue;
                            int pid;
                            if (!int.TryParse(fields[0], out pid))
                                continue;
                            if (pid != peopleids[j])
                                continue;

                            if (type.value == 4)
                            {
                                // Each matching show gets a blue line with its name and date,
                                // followed by a purple line giving the pay term and fields[2].
                                results.text += "\n<color=blue>" + cloud.p_shows[showpos].showname + " " + cloud.p_shows[showpos].dt.ToString(new CultureInfo("FR-fr")) + "</color>";

                                int userpos = cloud.getuserposfromid(pid);
                                if (userpos < 0 || userpos >= cloud.p_users.Count)
                                    continue;
                                int paytype;
                                if (!int.TryParse(fields[1], out paytype))
                                    continue;

                                // Paytypes 0 and 5 both print a percentage label, while 2, 6 and 7
                                // print the same cachet label.
                                if (paytype == 0)
                                    results.text += "\n<color=purple>%(" + fields[2] + ")</color>";
                                if (paytype == 1)
                                    results.text += "\n<color=purple>Forfait " + fields[2] + "€</color>";
                                if (paytype == 2)
                                    results.text += "\n<color=purple>Cachet " + fields[2] + "€</color>";
                                if (paytype == 4)
                                    results.text += "\n<color=purple>Groupé avec cachet précédent " + fields[2] + "€</color>";
                                if (paytype == 5)
                                    results.text += "\n<color=purple>%(" + fields[2] + ")</color>";
                                if (paytype == 6)
                                    results.text += "\n<color=purple>Cachet " + fields[2] + "€</color>";
                                if (paytype == 7)
                                    results.text += "\n<color=purple>Cachet " + fields[2] + "€</color>";
                            }

                            if (type.value == 8 || type.value == 9)
                            {
                                // Row columns: show name (30), internalid (20), room name (20),
                                // date and time (30), then a 7-wide hours or pay-type cell. A room
                                // that is not found leaves an empty padded cell.
                                results.text += "\n" + padded(cloud.p_shows[showpos].showname, 30);
                                results.text += " " + padded(cloud.p_shows[showpos].internalid, 20);
                                string roomname = "";
                                int roompos = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                                if (roompos >= 0)
                                {
                                    roomname = cloud.p_rooms[roompos].name;
                                }
                                results.text += " " + padded(roomname, 20);

                                results.text += " " + padded(cloud.p_shows[showpos].dt.ToString(new CultureInfo("FR-fr")), 30);
                                int userpos = cloud.getuserposfromid(pid);
                                if (userpos >= 0 && userpos < cloud.p_users.Count)
                                {
                                    int paytype;
                                    double spectacleheures = 0;
                                    double spectaclecachets = 0;
                                    if (int.TryParse(fields[1], out paytype))
                                    {
                                        switch (paytype)
                                        {
                                            // Paytype 2 counts 6 hours and half a cachet per show.
                                            // Three such shows give 18 hours and 1.5 cachets.
                                            case 2:
                                                {
                                                    spectacleheures = 6;
                                                    spectaclecachets = 0.5;
                                                    int k;
                                                    // Finds this person's contract by id and creates it
                                                    // on first use, so each person gets at most one
                                                    // contract however many shows they have.
                                                    for (k = 0; k < contrats.Count; k++)
                                                    {
                                                        if (contrats[k].peopleid == cloud.p_users[peoplepos].id)
                                                            break;
                                                    }
                                                    if (k == contrats.Count)
                                                    {
                                                        contrat newcontrat = new contrat();
                                                        newcontrat.peopleid = cloud.p_users[peoplepos].id;
                                                        newcontrat.showids = new List<int>();
                                                        newcontrat.heurespershows = new List<double>();
                                                        // The contract type is set only when the contract is
                                                        // created: 0 when fields[3] is exactly "Comédien",
                                                        // otherwise 1. It later chooses the template file.
                                                        newcontrat.type = (fields[3] == "Comédien") ? 0 : 1;

                                                        contrats.Add(newcontrat);
                                                    }
                                                    // showids and heurespershows grow together, so index
                                                    // k in both refers to the same show.
                                                    contrats[k].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[k].totalcachets += spectaclecachets;
                                                    contrats[k].totalheures += spectacleheures;




                                                    contrats[k].heurespershows.Add(spectacleheures);



                                                }
                                                break;
                                            // Paytype 6 counts 4 hours only for the first show of
                                            // a calendar date. Two shows on the same evening give
                                            // 4 + 0 = 4 hours, and no cachet is added. The test
                                            // only compares with the previous counted show, so it
                                            // depends on same-day shows coming one after another
                                            // in showposs.
                                            case 6:
                                                {
                                                    if (currentday != cloud.p_shows[showpos].dt.Day || currentmonth != cloud.p_shows[showpos].dt.Month || currentyear != cloud.p_shows[showpos].dt.Year)
                                                    {
                                                        currentday = cloud.p_shows[showpos].dt.Day;
                                                        currentmonth = cloud.p_shows[showpos].dt.Month;
                                                        currentyear = cloud.p_shows[showpos].dt.Year;
                                                        spectacleheures = 4;
                                                    }
                                                    int k;
                                                    for (k = 0; k < contrats.Count; k++)
                                                    {
                                                        if (contrats[k].peopleid == cloud.p_users[peoplepos].id)
                                                            break;
                                                    }
                                                    if (k == contrats.Count)
                                                    {
                                                        contrat newcontrat = new contrat();
                                                        newcontrat.peopleid = cloud.p_users[peoplepos].id;
                                                        newcontrat.showids = new List<int>();
                                                        newcontrat.heurespershows = new List<double>();
                                                        newcontrat.type = (fields[3] == "Comédien")?0:1;

                                                        contrats.Add(newcontrat);
                                                    }
                                                    contrats[k].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[k].totalcachets += spectaclecachets;
                                                    contrats[k].totalheures += spectacleheures;



                                                    contrats[k].heurespershows.Add(spectacleheures);


                                                }
                                                break;
                                            case 7:
                                                {

                                                    // Paytype 7 counts 3 hours per show and no cachet.
                                                    spectacleheures = 3;

                                                    int k;
                                                    for (k = 0; k < contrats.Count; k++)
                                                    {
                                                        if (contrats[k].peopleid == cloud.p_users[peoplepos].id)
                                                            break;
                                                    }
                                                    if (k == contrats.Count)
                                                    {
                                                        contrat newcontrat = new contrat();
                                                        newcontrat.peopleid = cloud.p_users[peoplepos].id;
                                                        newcontrat.showids = new List<int>();
                                                        newcontrat.heurespershows = new List<double>();
                                                        newcontrat.type = (fields[3] == "Comédien") ? 0 : 1;

                                                        contrats.Add(newcontrat);
                                                    }
                                                    contrats[k].showids.Add(cloud.p_shows[showpos].id);
                                                    contrats[k].totalcachets += spectaclecachets;
                                                    contrats[k].totalheures += spectacleheures;

                                                    contrats[k].heurespershows.Add(spectacleheures);
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    // For 2, 6 and 7 the hours cell is printed, blank when zero,
                                    // and added to the person's totals. The continue skips the
                                    // label switch below.
                                    if (paytype == 2 || paytype == 6 || paytype == 7)
                                    {
                                        results.text += " " + padded(spectacleheures == 0 ? "" : spectacleheures.ToString("0.00 H"), 7);

                                        totalheures += spectacleheures;
                                        totalcachets += spectaclecachets;
                                        continue;
                                    }
                                    // The other kept paytypes only get a label and add no hours.
                                    // Paytype 4 gets neither.
                                    switch (paytype)
                                    {
                                        case 0:
                                            results.text += " " + padded("%", 7);
                                            break;

                                        case 1:
                                            results.text += " " + padded("forfait", 7);
                                            break;
                                        case 5:
                                            results.text += " " + padded("% d100%", 7);
                                            break;
                                    }

                                }
                            }



                        }
                    }
                    // Totals are printed only when non-zero, so people paid only by percentage or
                    // flat fee get no total lines.
                    if (totalheures > 0)
                        results.text += "\nHeures totales: " + totalheures.ToString("0.00");

                    if (totalcachets > 0)
                        results.text += "\nTotal cachets: " + totalcachets.ToString("0.0");
                }
            }
            // Type 2 sums the recorded payments of each show by payment method, then sums them
            // over all shows.
            if (type.value == 2)
            {
                getpmok = 0;

                yield return new WaitUntil(() => cloud.getpms(login.loginowner) >= 0);

                cloud.OnSuccess += ongpmok;
                cloud.OnError += ongpmerr;
                yield return new WaitUntil(() => getpmok != 0);

                if (getpmok < 0)
                {
                    Debug.LogError("Erreur à la récupération de la liste des méthodes de paiement");

                }
                else
                {
                    // Indexed by position in cloud.p_pms, not by id, and summed over every
                    // selected show.
                    double[] ttotal = new double[cloud.p_pms.Count];
                    double ttotaltotal = 0;

                    // Overwrites results, including any earlier text of this run, with the show
                    // count.
                    results.text = showposs.Count + " spectacle(s)\n";
                    for (i = 0; i < showposs.Count; i++)
                    {
                        results.text += "\n\n<color=black>" + (i + 1) + " " + fullshowname(showposs[i]) + "</color>";
                        List<int> validreservations = new List<int>();
                        List<uint> totalnbs = new List<uint>();
                        List<double> totalamounts = new List<double>();
                        // A show whose capacity string is empty is still named but adds nothing to
                        // the totals.
                        string catandcaps = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
                        string[] tt = catandcaps.Split(';');
                        if (catandcaps.Length > 0)
                        {
                            for (j = 0; j < tt.Length; j++)
                            {
                                totalamounts.Add(0);
                                totalnbs.Add(0);
                            }
                            // Maps each reservation of this show to its position in
                            // cloud.p_reserves.
                            for (j = 0; j < cloud.p_reserves.Count; j++)
                            {
                                if (cloud.p_shows[showposs[i]].id != cloud.p_reserves[j].showid)
                                    continue;
                                validreservations.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));

                            }
                            int k;
                            double totalmontant = 0;
                            double[] totalautretype = new double[cloud.p_pms.Count];
                            int z2, j2;
                            // Two reservations of the same show with the same non-empty origin and
                            // the same types string are reported once as duplicates. Setting z2 to
                            // the count ends the outer loop after the inner break.
                            for (z2 = 0; z2 < validreservations.Count; z2++)
                            {
                                if (cloud.p_reserves[validreservations[z2]].origin.Length > 0 && cloud.p_reserves[validreservations[z2]].showid == cloud.p_shows[showposs[i]].id)
                                {
                                    for (j2 = 0; j2 < validreservations.Count; j2++)
                                    {
                                        if (z2 != j2 && cloud.p_reserves[validreservations[z2]].types == cloud.p_reserves[validreservations[j2]].types && cloud.p_reserves[validreservations[j2]].showid == cloud.p_shows[showposs[i]].id && cloud.p_reserves[validreservations[z2]].origin == cloud.p_reserves[validreservations[j2]].origin)
                                        {
                                            results.text += "\n\n<color=red>Des doublons de réservation existent</color>";
                                            z2 = validreservations.Count;
                                            break;
                                        }
                                    }
                                }

                            }

                            for (k = 0; k < validreservations.Count; k++)
                            {
                                // tpayd holds ';'-separated payments, each written as
                                // "amount$pmid$..." with at least four '$' fields. Shorter entries
                                // are skipped.
                                string[] tpayd = cloud.p_reserves[validreservations[k]].tpayd.Split(';');
                                foreach (string payment in tpayd)
                                {
                                    string[] fields = payment.Split('$');

                                    if (fields.Length < 4)
                                        continue;

                                    double montant = 0;
                                    // Commas become dots and the value is parsed with the
                                    // invariant culture, so "12,50" and "12.50" both give 12.5. A
                                    // failed parse leaves 0.
                                    double.TryParse(fields[0].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out montant);
                                    int pmid = -1;
                                    // TryParse always writes its out argument, so a failed parse
                                    // sets pmid to 0, not -1.
                                    int.TryParse(fields[1], out pmid);

                                    int a;
                                    // A linear search turns the method id into a position. An
                                    // unknown id is logged and its amount is not counted.
                                    for (a = 0; a < cloud.p_pms.Count; a++)
                                    {
                                        if (pmid == cloud.p_pms[a].id)
                                            break;
                                    }
                                    if (a == cloud.p_pms.Count)
                                    {
                                        Debug.LogError("Identifiant de méthode de paiement introuvable");
                                        continue;
                                    }
                                    totalautretype[a] += montant;
                                    totalmontant += montant;
                                    ttotal[a] += montant;
                                    ttotaltotal += montant;
                                }
                            }
                            // A method with fixedvalue 0 prints its sum. Otherwise the sum is
                            // shown as a count times the fixed value: 30 with fixedvalue 10 gives
                            // "3x10.00=30.00€". A sum of 25 gives 2.5, which is not whole, so the
                            // line is printed in red as abnormal.
                            for (j = 0; j < cloud.p_pms.Count; j++)
                            {
                                if (totalautretype[j] != 0)
                                {
                                    if (cloud.p_pms[j].fixedvalue == 0)
                                        results.text += "\r\n" + cloud.p_pms[j].title + " " + totalautretype[j].ToString("0.00€");
                                    else if ((int)(totalautretype[j] / cloud.p_pms[j].fixedvalue) == (totalautretype[j] / cloud.p_pms[j].fixedvalue))
                                        results.text += "\r\n" + cloud.p_pms[j].title + " " + (int)(totalautretype[j] / cloud.p_pms[j].fixedvalue) + "x" + cloud.p_pms[j].fixedvalue.ToString("0.00") + "=" + totalautretype[j].ToString("0.00€");
                                    else
                                    {
                                        results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                        results.text += "\r\n" + cloud.p_pms[j].title + " " + totalautretype[j].ToString("0.00€");
                                        results.text += "</color>";

                                    }
                                }
                            }


                            results.text += "\n\r*** Total: " + totalmontant.ToString("0.00€");


                        }
                    }
                    // The overall block is printed only when more than one show was selected,
                    // using the same formatting rules as the per-show lines.
                    if (showposs.Count > 1)
                    {
                        results.text += "\n\nTotaux pour l'ensemble des spectacles sélectionnés";

                        for (j = 0; j < cloud.p_pms.Count; j++)
                        {
                            if (ttotal[j] != 0)
                            {
                                if (cloud.p_pms[j].fixedvalue == 0)
                                    results.text += "\r\n" + cloud.p_pms[j].title + " " + ttotal[j].ToString("0.00€");
                                else if ((int)(ttotal[j] / cloud.p_pms[j].fixedvalue) == (ttotal[j] / cloud.p_pms[j].fixedvalue))
                                    results.text += "\r\n" + cloud.p_pms[j].title + " " + (int)(ttotal[j] / cloud.p_pms[j].fixedvalue) + "x" + cloud.p_pms[j].fixedvalue.ToString("0.00") + "=" + ttotal[j].ToString("0.00€");
                                else
                                {
                                    results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                    results.text += "\r\n" + cloud.p_pms[j].title + " " + ttotal[j].ToString("0.00€");
                                    results.text += "</color>";

                                }
                            }
                        }


                        results.text += "\n\r*** Total: " + ttotaltotal.ToString("0.00€");
                    }

                }

            }
            // The ticket reports for types 1, 5, 6 and 10 to 14. Each show's reservations go
            // through showstatforthesereservesposs, and its totals are summed for the summary.
            if (type.value == 1 || type.value == 5 || type.value == 6 || type.value == 10 || type.value == 11 || type.value==12 || type.value==13 || type.value==14)
            {
                results.text = showposs.Count + " spectacle(s)\n";
                for (i = 0; i < showposs.Count; i++)
                {
                    // Types 12 to 14 print no per-show heading or detail, only the summary block.
                    if (type.value != 12 && type.value != 13 && type.value != 14)
                        results.text += "\n<color=black>" + (i + 1) + " " + fullshowname(showposs[i]) + "</color>\n";
                    List<int> validreservations = new List<int>();
                    List<uint> totalnbs = new List<uint>();
                    List<double> totalamounts = new List<double>();
                    string catandcaps = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
                    string[] tt = catandcaps.Split(';');
                    // Shows with an empty capacity string are skipped entirely, but they still
                    // count in showposs.Count for the averages.
                    if (catandcaps.Length > 0)
                    {
                        for (j = 0; j < tt.Length; j++)
                        {
                            totalamounts.Add(0);
                            totalnbs.Add(0);
                        }
                        for (j = 0; j < cloud.p_reserves.Count; j++)
                        {
                            if (cloud.p_shows[showposs[i]].id != cloud.p_reserves[j].showid)
                                continue;
                            validreservations.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));

                        }
                        double retouttva, retoutttc, retafacturerpartage50, retouttht, retmontantdroitdauteur, retmontantastpcnv;
                        List<double> showttva = new List<double>();
                        List<double> showtva = new List<double>();
                        // onlyplace is true for types 5, 6 and 10 to 14. The show's dauteur, frais
                        // and astpcnv values then feed the sharing calculation.
                        string result = showstatforthesereservesposs(ref showttva, ref showtva, out retouttva, out retoutttc, out retafacturerpartage50, out retouttht, validreservations, ref totalnbs, ref totalamounts, tt, out retmontantdroitdauteur, out retmontantastpcnv, false, cloud.p_shows[showposs[i]].dauteur, 0, (type.value == 5 || type.value == 6 || type.value == 12 || type.value == 13 || type.value == 14 || type.value==10 || type.value==11), cloud.p_shows[showposs[i]].frais, cloud.p_shows[showposs[i]].astpcnv);
                        // Only types 1, 5 and 6 append the per-show detail text.
                        if (type.value != 10 && type.value != 11 && type.value != 12 && type.value != 13 && type.value != 14)
                            results.text += result;

                        // Merges this show's per-rate TVA into the run totals by rate value. A
                        // rate seen for the first time is appended, and a known rate adds to its
                        // slot.
                        for(int j2=0;j2< showttva.Count;j2++)
                        {
                            int jj = bigtotalttvas.IndexOf(showttva[j2]);
                            if(jj<0)
                            {
                                bigtotalttvas.Add(showttva[j2]);
                                bigtotaltvas.Add(showtva[j2]);
                            }
                            else
                            {
                                bigtotaltvas[jj] += showtva[j2];
                            }
                            
                        }
                        bigtotaldroitsdauteur +=retmontantdroitdauteur;
                        bigtotalastpcnv += retmontantastpcnv;
                        bigtotaltva +=retouttva;
                        bigtotalafacturer += retafacturerpartage50;
                        bigtotalht += retouttht;
                        bigtotalttc += retoutttc;
                        // Only the first category's count adds to the run's place total.
                        bigtotalnbplaces += (int)totalnbs[0];
                    }
                }
            }
            // Summary block. Which lines appear depends on type.value, and type 5 prints only the
            // amount to bill.
            if (bigtotalafacturer > 0 && type.value != 10 && type.value != 11 && type.value != 12 && type.value != 13 && type.value != 14)
                results.text += "\n<color=black>Total global à facturer HT: " + bigtotalafacturer.ToString("0.00") + "€</color>";
            if (type.value != 5)
            {
                if (bigtotalht > 0 && showposs.Count > 0)
                {
                    results.text += "\n<color=black>Nombre total de places: " + bigtotalnbplaces.ToString() + "</color>";
                    // Integer division: 7 places give 3.
                    if (type.value == 11)
                        results.text += "\n<color=black>Nombre total de places/2: " + (bigtotalnbplaces / 2).ToString() + "</color>";

                    if (type.value != 10 && type.value != 11)
                        results.text += "\n<color=black>Moyenne nombre de places par spectacle: " + (bigtotalnbplaces / (showposs.Count)).ToString() + "</color>";
                }
                if (bigtotalht > 0)
                {
                    if (type.value != 10 && type.value != 11)
                        results.text += "\n<color=black>Moyenne ca HT par spectacle: " + ((bigtotalht) / (showposs.Count)).ToString("0.00") + "€</color>";
                    if (type.value != 10)
                        results.text += "\n<color=black>Total global HT: " + (bigtotalht).ToString("0.00") + "€</color>";
                    if (type.value == 11)
                        results.text += "\n<color=black>Total global HT /2: " + (bigtotalht / 2).ToString("0.00") + "€</color>";

                    // Average place price is the HT total divided by the total places. Example:
                    // 1000 over 80 places gives 12.50.
                    results.text += "\n<color=black>Moyenne prix des places HT: " + ((bigtotalht) / (bigtotalnbplaces)).ToString("0.00") + "€</color>";
                }
                if (bigtotalttc > 0)
                {
                    if (type.value != 11)
                        results.text += "\n<color=black>Total global TTC: " + (bigtotalttc).ToString("0.00") + "€</color>";
                    if (type.value != 10 && type.value != 11)
                        results.text += "\n<color=black>Moyenne prix des places TTC: " + ((bigtotalttc) / (bigtotalnbplaces)).ToString("0.00") + "€</color>";

                    if (type.value != 10 && type.value != 11)
                        results.text += "\n<color=black>Moyenne ca TTC par spectacle: " + (bigtotalttc / (showposs.Count)).ToString("0.00") + "€</color>";
                }
                if (bigtotaltva > 0 && type.value != 10 && type.value != 11)
                    results.text += "\n<color=black>Total global TVA : " + (bigtotaltva).ToString("0.00") + "€</color>";
                if (bigtotaldroitsdauteur > 0 && type.value != 11)
                    results.text += "\n<color=black>Total global droits d'auteur : " + bigtotaldroitsdauteur.ToString("0.00") + "€</color>";
                // The ASTP/CNV total is printed whole and halved, except for type 10.
                if (bigtotalastpcnv > 0 && type.value != 10)
                {
                    results.text += "\n<color=black>Total global ASTP/CNV : " + (bigtotalastpcnv).ToString("0.00") + "€</color>";
                    results.text += "\n<color=black>Total global ASTP/CNV /2 : " + (bigtotalastpcnv / 2).ToString("0.00") + "€</color>";
                }

                // One line per distinct TVA rate, merged across shows, omitted for types 10 and
                // 11.
                if (bigtotalttvas.Count > 0)
                {
                    for (int j2 = 0; j2 < bigtotalttvas.Count; j2++)
                    {
                        if (type.value != 10 && type.value != 11)
                            results.text += "\nTotal global tva à " + bigtotalttvas[j2].ToString("0.00") + "% " + bigtotaltvas[j2].ToString("0.00") + "€";
                    }
                }
            }
            results.text += "\nFait!";
        }
        // Type 9 builds one contract document per entry in contrats. Each is produced by writing
        // two JSON files and starting an external program on them.
        if(type.value==9)
        {
            for(int cc=0;cc<contrats.Count;cc++)
            {
                topdf pdf = new topdf();
                // Example: a person with three paytype 2 shows has 1.5 cachets, giving "1.5
                // cachets de 118 euros bruts" and a total of 177.
                double montantcachet = 118;
                pdf.type = contrats[cc].type;
                pdf.LISTECACHETETMONTANT = "- " + contrats[cc].totalcachets.ToString() + " cachets de " + montantcachet.ToString()+" euros bruts,";
                pdf.TOTALCACHETETMONTANT = "- Soit un total de " + (contrats[cc].totalcachets * montantcachet).ToString() + " euros.";
                pdf.DATEDUJOUR = DateTime.Now.ToShortDateString();
                // The first listed show seeds the start and end dates, the show-name list and the
                // location list. The loop from index 1 then extends them.
                int showpos = cloud.getshowposfromid(contrats[cc].showids[0]);

                DateTime dateengagement = cloud.p_shows[showpos].dt;
                DateTime datefin = cloud.p_shows[showpos].dt;
                pdf.LISTENOMSPECTACLESAVECNUMEROOBJETS = "- "+cloud.p_shows[showpos].showname + "  (n° d’objet :" + cloud.p_shows[showpos].internalid + ")";
                List<string> internalids = new List<string>();
                internalids.Add(pdf.LISTENOMSPECTACLESAVECNUMEROOBJETS);
                pdf.LISTELIEUXREPRESENTATION = "";
                int roomposs = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                if (roomposs >= 0)
                {
                    pdf.LISTELIEUXREPRESENTATION += cloud.p_rooms[roomposs].name + " " + cloud.p_rooms[roomposs].postaladdress;
                }

                List<string> roomsnames = new List<string> { pdf.LISTELIEUXREPRESENTATION };
               


                // One pass of adjacent swaps moves the latest show to the end, which the week loop
                // below uses as its stop bound. The hours are swapped with the ids so that each
                // value stays with its show.
                for (int k = 0; k < contrats[cc].showids.Count-1; k++)
                {
                    int showposk = cloud.getshowposfromid(contrats[cc].showids[k]);
                    int showposl = cloud.getshowposfromid(contrats[cc].showids[k+1]);
                    if (cloud.p_shows[showposk].dt > cloud.p_shows[showposl].dt)
                    {
                        int showid = contrats[cc].showids[k];
                        contrats[cc].showids[k] = contrats[cc].showids[k+1];
                        contrats[cc].showids[k+1] = showid;
                        double heures = contrats[cc].heurespershows[k];
                        contrats[cc].heurespershows[k] = contrats[cc].heurespershows[k + 1];
                        contrats[cc].heurespershows[k + 1] = heures;

                    }
                }

                pdf.LISTESEMAINESAVECHEURES = "";

                // Steps back one day at a time to a Monday, keeping the time of day. A Wednesday
                // 20:00 show gives Monday 20:00, so each week window runs from that time to the
                // same time seven days later.
                DateTime mondaydate = cloud.p_shows[cloud.getshowposfromid(contrats[cc].showids[0])].dt;
                while (mondaydate.DayOfWeek != DayOfWeek.Monday)
                    mondaydate -= new TimeSpan(1, 0, 0, 0);

                // Sums the hours of the contract's shows within each seven-day window. Only weeks
                // with hours get a line, and the do-while runs at least once even for a single
                // show.
                do
                {
                    double heuressemaine = 0;
                    for (int k = 0; k < contrats[cc].showids.Count; k++)
                    {
                        if (cloud.p_shows[cloud.getshowposfromid(contrats[cc].showids[k])].dt >= mondaydate
                            && cloud.p_shows[cloud.getshowposfromid(contrats[cc].showids[k])].dt < mondaydate + new TimeSpan(7, 0, 0, 0))
                            heuressemaine += contrats[cc].heurespershows[k];
                    }

                    if (heuressemaine > 0)
                    {
                        if (pdf.LISTESEMAINESAVECHEURES.Length > 0)
                            pdf.LISTESEMAINESAVECHEURES += "\r\n";
                        pdf.LISTESEMAINESAVECHEURES += "Semaine du " + mondaydate.ToLongDateString() + " au " + (mondaydate + new TimeSpan(6, 0, 0, 0)).ToLongDateString();
                        pdf.LISTESEMAINESAVECHEURES += " : " + heuressemaine.ToString() + " heures";
                    }
                    mondaydate += new TimeSpan(7, 0, 0, 0);
                } while (mondaydate < cloud.p_shows[cloud.getshowposfromid(contrats[cc].showids[contrats[cc].showids.Count - 1])].dt);
              
                // Index 0 was handled above. Later shows add their location and name only when the
                // exact text is new, and they widen the date range to the earliest and latest
                // show.
                for (j = 1; j < contrats[cc].showids.Count; j++)
                {
                    showpos = cloud.getshowposfromid(contrats[cc].showids[j]);
                    roomposs = cloud.getroomposfromid(cloud.p_shows[showpos].room);
                    if (roomposs >= 0)
                    {

                        string rn = cloud.p_rooms[roomposs].name + " " + cloud.p_rooms[roomposs].postaladdress;
                        if (!roomsnames.Contains(rn))
                        {
                            roomsnames.Add(rn);
                            pdf.LISTELIEUXREPRESENTATION += "\r\n" + rn;
                        }

                    }
                    string internalid = "- " + cloud.p_shows[showpos].showname + "  (n° d’objet :" + cloud.p_shows[showpos].internalid + ")";
                    if (!internalids.Contains(internalid))
                    {
                        internalids.Add(internalid);
                        pdf.LISTENOMSPECTACLESAVECNUMEROOBJETS += "\r\n" + internalid;
                    }
                    if (dateengagement > cloud.p_shows[showpos].dt)
                        dateengagement = cloud.p_shows[showpos].dt;
                    if (datefin < cloud.p_shows[showpos].dt)
                        datefin = cloud.p_shows[showpos].dt;
                }


                pdf.DATEENGAGEMENT = dateengagement.ToShortDateString();
                pdf.DATEFINCONTRAT = datefin.ToShortDateString();
                pdf.DATEDEBUTCONTRAT = pdf.DATEENGAGEMENT;
                // Uses the contract's total hours, summed over all its shows, as the monthly
                // figure.
                pdf.TOTALHEURESPARMOIS = contrats[cc].totalheures.ToString() + " heures par mois";
                var peopleposition = cloud.getuserposfromid(contrats[cc].peopleid);

                // Each empty personal field adds a red warning to results, but the document is
                // still generated with whatever the record holds.
                if (cloud.p_users[peopleposition].titre.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[peopleposition].firstname + " " + cloud.p_users[peopleposition].lastname + ": Titre non documenté</color>";
                }
                if (cloud.p_users[peopleposition].nationalite.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[peopleposition].firstname + " " + cloud.p_users[peopleposition].lastname + ": Nationalité non documentée</color>";
                }
                if (cloud.p_users[peopleposition].numss.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[peopleposition].firstname + " " + cloud.p_users[peopleposition].lastname + ": Numéro sécurité sociale non documenté</color>";
                }
                if (cloud.p_users[peopleposition].numcongesspectacle.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[peopleposition].firstname + " " + cloud.p_users[peopleposition].lastname + ": Numéro congés spectacle non documenté</color>";
                }
                if (cloud.p_users[peopleposition].datenaissance.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[peopleposition].firstname + " " + cloud.p_users[peopleposition].lastname + ": Date de naissance non documentée</color>";
                }
                if (cloud.p_users[peopleposition].lieunaissance.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[peopleposition].firstname + " " + cloud.p_users[peopleposition].lastname + ": Lieu de naissance non documenté</color>";
                }
                if (cloud.p_users[peopleposition].postaladd.Length == 0)
                {
                    results.text += "\n<color=red>" + cloud.p_users[peopleposition].firstname + " " + cloud.p_users[peopleposition].lastname + ": Adresse postale non documentée</color>";
                }

                // Path.GetTempFileName creates an empty, uniquely named file, and the writer opens
                // it in append mode, so each file holds one JSON line. The external program reads
                // these paths, so they must still exist after Process.Start returns.
                string userjson = JsonUtility.ToJson(cloud.p_users[peopleposition]);
                string userfile = System.IO.Path.GetTempFileName();
                StreamWriter writer1 = new StreamWriter(userfile, true);
                writer1.WriteLine(userjson);
                writer1.Close();

                string pdfjson = JsonUtility.ToJson(pdf);
                string pdffile = System.IO.Path.GetTempFileName();
                StreamWriter writer2 = new StreamWriter(pdffile, true);
                writer2.WriteLine(pdfjson);
                writer2.Close();

                // The program and both template files are looked up under the StreamingAssets
                // folder with backslash separators.
                string execcommand = UnityEngine.Application.streamingAssetsPath+"\\Release\\net8.0\\pdf.exe";

                string arg = "";
                if (pdf.type == 0)
                    arg = UnityEngine.Application.streamingAssetsPath + "\\Release\\net8.0\\contratcomedien.txt";
                else
                    arg = UnityEngine.Application.streamingAssetsPath + "\\Release\\net8.0\\contratregisseur.txt";
                // Arguments are quoted paths in this order: user JSON, template, document JSON.
                // Contract type 0 selects the comedian template and any other type the other one.
                string arguments = "\"" + userfile + "\" \"" + arg + "\" \"" + pdffile + "\"";
                // Process.Start returns without waiting, so each contract's program is started
                // while the loop moves on.
                System.Diagnostics.Process.Start(execcommand, arguments);
            }
        }
        // Normal end of a run, clearing the flag so that Update may start the next one.
        inrefresh = false;
    }

    /// <summary>
    /// Sums tickets for the reservations at the given positions, grouped by category name, price
    /// and TVA rate, and returns a text summary. It also adds counts and TTC amounts into totalnbs
    /// and totalamounts by category, and merges per-rate TVA into ttvas and tvas. With onlyplace it
    /// computes the amount to bill after droits, astpcnv, halving and frais. Callers must size
    /// totalnbs and totalamounts for every category index the reservations produce.
    /// </summary>
    public string showstatforthesereservesposs(ref List<double> ttvas,ref List<double> tvas, out double totaltva, out double totalttc, out double afacturerpartage50, out double totalht, List<int> reserveposs, ref List<uint> totalnbs, ref List<double> totalamounts, string[] catandcaps, out double retmontantdroitdauteur, out double retmontantastpcnv, bool nortf = false, double droits = 0, double prcdu = 0, bool onlyplace=false, double frais = 0, double astpcnv = 0)
    {
        string res = "";

        int i;
        List<string> caps = new List<string>();
        List<double> perttva = new List<double>();
        List<uint> perttvanb = new List<uint>();
        List<double> perttvaprice = new List<double>();
        bool hasrefunds = false;
        for (i = 0; i < reserveposs.Count; i++)
        {
            List<uint> nbs = new List<uint>();
            List<double> amountsht = new List<double>();
            List<double> amountsttc = new List<double>();
            List<uint> nbpertarif = new List<uint>();

            int j = reserveposs[i];
            // Positions beyond the reservation list are ignored.
            if (j >= cloud.p_reserves.Count)
                continue;
            // The show's prices are ';'-separated tarifs of "name:price:?:tvaindex", and tvaindex
            // points into the show's ';'-separated TVA list.
            string[] tarifs = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[j].showid)].prices.Split(';');
            string[] ttva = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[j].showid)].tva.Split(';');

            // The first call fills the per-category counts and TTC amounts and the per-tarif
            // counts. The second call, with other flags, only serves to detect refunds through its
            // returned text.
            reservelist.toplacestr(cloud, cloud.p_reserves[j].showid, cloud.p_reserves[j].types, ref nbs, ref amountsht, ref amountsttc, ref nbpertarif, cloud.p_reserves[j].printed, cloud.p_reserves[j].refunded, true, true, false, onlyplace);
            List<uint> refundednbs = new List<uint>();
            List<double> refundedamountsht = new List<double>();
            List<double> refundedamountsttc = new List<double>();
            List<uint> refundednbpertarif = new List<uint>();
            string refunds
                = reservelist.toplacestr(cloud, cloud.p_reserves[j].showid, cloud.p_reserves[j].types, ref refundednbs, ref refundedamountsht, ref refundedamountsttc, ref refundednbpertarif, cloud.p_reserves[j].printed, cloud.p_reserves[j].refunded, true, false, true,onlyplace);
                // Adds this reservation into the caller's totals by category index, which is why
                // the caller sizes those lists first.
                for (int k = 0; k < nbs.Count; k++)
                {
                    totalamounts[k] += amountsttc[k];

                    totalnbs[k] += nbs[k];
                }
                if (refunds.Length > 0)
                    hasrefunds = true;
                // Tarifs with a bad TVA index, price or rate are left out of the grouped counts.
                // They are still counted in totalnbs above.
                for (int k = 0; k < nbpertarif.Count; k++)
                {
                    if (nbpertarif[k] > 0)
                    {
                        string capname = tarifs[k].Split(':')[0];
                        double capprice;
                        int tvaid;
                        if (tarifs[k].Split(':')[3] != null)
                        {
                            if (int.TryParse(tarifs[k].Split(':')[3],out tvaid))
                            {
                                if (tvaid >= 0 && tvaid < ttva.Length)
                                {
                                    if (double.TryParse(tarifs[k].Split(':')[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out capprice))
                                    {
                                        double tvavalue = 0;

                                        if (double.TryParse(ttva[tvaid].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out tvavalue))
                                        {
                                            int z;
                                            // Finds the group with the same name, price and TVA
                                            // rate, or creates one at index z, so identical
                                            // tickets from different reservations share a count.
                                            for (z = 0; z < caps.Count; z++)
                                            {
                                                if (caps[z] == capname && perttvaprice[z] == capprice && perttva[z] == tvavalue)
                                                    break;
                                            }
                                            if (z == caps.Count)
                                            {
                                                caps.Add(capname);
                                                perttvaprice.Add(capprice);
                                                perttvanb.Add(0);
                                                perttva.Add(tvavalue);
                                            }
                                            perttvanb[z] += nbpertarif[k];
                                        }
                                       
                                    }
                                }
                            }
                        }
                    }
                }
        }
        // A single reservation with refunds adds the remark once for the whole set.
        if (hasrefunds)
        {
            if (!nortf)
                res += "<color=red>";
            res += "\r\nRemarque : des remboursements existent, les tickets remboursés ne sont pas comptabilisés dans les informations ci-dessous";
            if (!nortf)
                res += "</color>";

        }
        if (!nortf)
            res += "<color=#008000ff>";
        List<double> tvaval = new List<double>();
        List<double> tvaprix= new List<double>();
        List<double> tvaamount = new List<double>();

        // Builds one slot per distinct TVA rate and sums price times count into tvaprix, the TTC
        // amount for that rate.
        for (i = 0; i < caps.Count; i++)
        {
            if(!tvaval.Contains(perttva[i]))
            {
                tvaval.Add(perttva[i]);
                tvaamount.Add(0);
                tvaprix.Add(0);
            }

            if (perttvanb[i] > 0)
                res += "\n"+perttvanb[i].ToString()+" Ticket(s) " + caps[i] + " " + perttvaprice[i].ToString()+"€ Tva "+ perttva[i].ToString()+"%";
            int j2;
            for (j2 = 0; j2 < tvaval.Count; j2++)
            {
                if(tvaval[j2]==perttva[i])
                {
                    tvaprix[j2]+= perttvaprice[i]*perttvanb[i];
                }
            }
        }
        // HT is TTC divided by 1 plus the rate over 100, and TVA is the difference. Example: 110
        // at 10% gives HT 100 and TVA 10.
        for (i = 0; i < tvaval.Count; i++)
        {
            double amountht = tvaprix[i] / (1.0 + tvaval[i] / 100.0);
            tvaamount[i] = tvaprix[i] - amountht;
        }

        if (!nortf)
        {
            res += "</color>";
            res += "<color=purple>";

        }
        // One line per category with its count, TTC sum and average price. These totals include
        // every reservation passed in by the caller so far.
        for (i = 0; i < totalnbs.Count; i++)
        {
            if (totalnbs[i] > 0)
            {
                string[] cc = catandcaps[i].Split(':');
                res += "\n" + totalnbs[i].ToString() + " " + cc[0] + " " + totalamounts[i].ToString("0.00") + "€ Moyenne prix:" + (totalamounts[i] / totalnbs[i]).ToString("0.00") + "€";
            }
        }

        if (!nortf)
        {
            res += "</color>";
            res += "<color=#808000ff>";
        }
        double montantht = 0;
        double montantttc = 0;
        double montanttva = 0;


        // Rates with a zero TTC sum are skipped. The others add to the overall HT, TTC and TVA and
        // are merged into ttvas and tvas by rate value.
        for (i = 0; i < tvaval.Count; i++)
        {
            if (tvaprix[i] > 0)
            {
                montantttc += tvaprix[i];
                
                double amountht = tvaprix[i] / (1.0 + tvaval[i] / 100.0);
                montantht += amountht;

                montanttva += tvaamount[i];

                res += "\nTva à " + tvaval[i].ToString("0.00") + "% "+"HT:"+amountht.ToString("0.00")+" TVA:"+tvaamount[i].ToString("0.00")+"€"+" TTC:"+tvaprix[i].ToString("0.00")+"€";
                int jj = 0;
                for (; jj < ttvas.Count; jj++)
                {
                    if (ttvas[jj] == tvaval[i])
                        break;
                }
                if (jj == ttvas.Count)
                {
                    ttvas.Add(0);
                    tvas.Add(0);
                }
                ttvas[jj] = tvaval[i];
                tvas[jj] += tvaamount[i];

            }


        }

        if (!nortf)
            res += "</color>";
        // Without onlyplace this stays unused, so afacturerpartage50, the droits amount and the
        // astpcnv amount stay 0.
        double montantpartage = montantht;
        res += "\nTotaux HT:" + montantht.ToString("0.00") + "€ TTC:" + montantttc.ToString("0.00") + "€ TVA:"+montanttva.ToString("0.00") + "€";
        totaltva = montanttva;
        double montantdroitdauteur=0;
        double montantastpcnv = 0;

        afacturerpartage50 = 0;

        // Example: HT 1000 and TTC 1100 with astpcnv 3.5 and droits 10 give 35 and 110. The shared
        // amount is (1000 - 145) / 2 = 427.5, and frais of 50 make 477.5 to bill.
        if(onlyplace)
        {


            // astpcnv is a percentage of the HT total.
            if (astpcnv > 0)
            {
                montantastpcnv = montantht * astpcnv / 100.0;
                res += "\nAstp Cnv " + astpcnv.ToString() + "% calculé sur total HT: " + montantastpcnv.ToString("0.00") + "€";
                if (droits == 0)
                    res += "\nTotaux HT-astpcnv: " + (montantht - montantastpcnv).ToString("0.00") + "€";

                montantpartage = montantht - montantastpcnv;
            }

            if (droits > 0)
            {
                // droits is a percentage of the TTC total, but it is subtracted from HT.
                montantdroitdauteur = montantttc * droits / 100.0;
                res += "\nDroits d'auteur " + droits.ToString() + "% calculé sur total TTC: " + montantdroitdauteur.ToString("0.00") + "€";
                if (astpcnv == 0)
                    res += "\nTotaux HT-droits d'auteurs: " + (montantht - montantdroitdauteur).ToString("0.00") + "€";

                montantpartage = montantht - montantdroitdauteur;
            }
            // When both apply, this replaces the single deductions set above with their sum.
            if (astpcnv > 0 && droits > 0)
            {
                montantpartage = montantht-(montantdroitdauteur+montantastpcnv);
                res += "\nTotaux HT-(droits d'auteurs+astpcnv): " + (montantht - montantdroitdauteur - montantastpcnv).ToString("0.00") + "€";
            }

            // The amount left after deductions is halved, and frais is added on top without being
            // halved.
            montantpartage = montantpartage / 2;
            afacturerpartage50 = montantpartage;
            if(frais>0)
            {
                res += "\nPour info, si partage (50%): " + montantpartage.ToString("0.00") + "€ +" + frais.ToString("0.00") + "€ (frais) = " + (montantpartage+frais).ToString("0.00") + "€";
                afacturerpartage50 = montantpartage + frais;
            }
            else
            {
                res += "\nPour info, si partage (50%): " + montantpartage.ToString("0.00") + "€";

                afacturerpartage50 = montantpartage;
            }



        }

        // The returned HT, TTC and TVA come from the grouped tarif prices, not from totalamounts.
        totalht = montantht;
        res += "\n";


        totalttc = montantttc;

        retmontantdroitdauteur= montantdroitdauteur;
        retmontantastpcnv= montantastpcnv;
        return res;
    }

    /// <summary>
    /// Joins the show name, its room's short name and its date in fr-FR format. The room must exist
    /// in cloud.p_rooms for the lookup to succeed.
    /// </summary>
    string fullshowname(int pos)
    {

        return cloud.p_shows[pos].showname + " " + getroominfos(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[pos].room)]) + " " + cloud.p_shows[pos].dt.ToString(new CultureInfo("fr-FR"));
    }
    string getroominfos(pcloud.p_room R)
    {
        return R.shortname;
    }

    /// <summary>
    /// Starts the pending refresh once no run is active and more than 1000 ms have passed since the
    /// last refresh call. Clearing pleaserefresh before starting the coroutine ensures that one
    /// request gives one run.
    /// </summary>
    void Update()
    {
      
        if (pleaserefresh == true)
        {
            if (!inrefresh)
            {

                // Each new call to refresh moves pleaserefreshtime forward, so a burst of calls
                // leads to a single run about a second after the last one.
                if (System.Environment.TickCount - pleaserefreshtime > 1000)
                {
                    pleaserefresh = false;
                    
                    inrefresh = true;
                    StartCoroutine(dorefresh());

                }

            }
        }
    }

    /// <summary>
    /// Only records the request; Update performs it later. This lets filter edits call it
    /// repeatedly without overlapping runs.
    /// </summary>
    public void refresh()
    {
        pleaserefresh = true;
        pleaserefreshtime = System.Environment.TickCount;

    }



    /// <summary>
    /// Leaves for the scene at build index 1.
    /// </summary>
    public void onback()
    {

        SceneManager.LoadScene(1);


    }

    /// <summary>
    /// Serialized to JSON for the external program. Each string field holds preformatted contract
    /// text, with lines joined by "\r\n", and type selects the template file.
    /// </summary>
    class topdf
    {
        public int type;
        public string DATEENGAGEMENT;
        public string DATEDUJOUR;
        public string LISTENOMSPECTACLESAVECNUMEROOBJETS;
        public string DATEDEBUTCONTRAT;
        public string DATEFINCONTRAT;
        public string LISTELIEUXREPRESENTATION;
        public string LISTECACHETETMONTANT;
        public string TOTALCACHETETMONTANT;
        public string TOTALHEURESPARMOIS;
        public string LISTESEMAINESAVECHEURES;
    }

    /// <summary>
    /// One person's contract data gathered by report types 8 and 9. showids and heurespershows are
    /// parallel lists, while totalcachets and totalheures are running sums over the same shows.
    /// </summary>
    class contrat
    {
        public int type;
        public int peopleid;
        public List<int> showids;
        public double totalcachets;
        public double totalheures;
        public List<double> heurespershows;
    };


}
