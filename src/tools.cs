/*
 * Runs one of four data-integrity checks, chosen in a dropdown, against the cloud data of the
 * logged-in owner and writes a colored French report into a text field. The doit button starts the
 * process coroutine. It first loads rooms and shows, then branches on the dropdown value:
 * transaction journal hash checks, duplicate reservations, out-of-range price references in
 * reservations, or shows that share a room and a date. Each cloud request is paired with a success
 * handler and an error handler; both detach themselves and set an integer flag that the coroutine
 * waits on. The stop button sets a flag that the coroutine reads only while waiting and inside its
 * loops.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class tools : MonoBehaviour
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
    /// Report output. It is reset when a run starts and overwritten, not appended to, on a stop or
    /// an error, so earlier report lines are lost in those cases.
    /// </summary>
    public TMP_InputField results;
    /// <summary>
    /// This button and stopbutton are swapped, so only one is visible while a run is in progress;
    /// process shows doitbutton again on every exit path.
    /// </summary>
    public GameObject doitbutton;
    public GameObject stopbutton;
    /// <summary>
    /// Set by stop and cleared by doit. process reads it only in its stop-aware waits and loops, so
    /// a stop requested while rooms or shows are loading takes effect later.
    /// </summary>
    bool pleasestop;

    /// <summary>
    /// Dropdown index 0 to 3 selects the check; any other value runs no check and goes straight to
    /// the final message.
    /// </summary>
    public TMP_Dropdown type;

    public pcloud cloud;

    /// <summary>
    /// One flag per request kind: 0 while pending, 1 after the success handler has parsed the
    /// reply, -1 after the error handler.
    /// </summary>
    int gettok;
    int getrok;
    int getroomsok;
    int getshowok;

    /// <summary>
    /// Clears the stop flag before starting, so a stop left over from an earlier run does not end
    /// the new run at its first check.
    /// </summary>
    public void doit()
    {
        pleasestop = false;
        doitbutton.SetActive(false);
        stopbutton.SetActive(true);
        StartCoroutine(process());
    }
    /// <summary>
    /// Only requests a stop; the coroutine restores doitbutton and writes the stopped message when
    /// it next reads the flag.
    /// </summary>
    public void stop()
    {
        stopbutton.SetActive(false);
        pleasestop = true;
        results.text += "\nArrêt demandé...";
    }

    public void onback()
    {
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Removes itself and its error partner from the cloud events so a later request's reply is not
    /// routed here. It parses the reply into cloud.p_journaux before setting the flag, so the
    /// coroutine never sees a success flag with an unparsed list.
    /// </summary>
    public void ongtook(string s)
    {
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        cloud.parsejournaux(s);
        gettok = 1;
    }
    /// <summary>
    /// Logs, detaches both handlers, and marks the transactions request as failed so the waiting
    /// coroutine reports an error.
    /// </summary>
    public void ongtoerr(string s)
    {
        Debug.LogError("ongtoerr:" + s);
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
        gettok = -1;
    }
    /// <summary>
    /// Same one-shot pattern for reservations; the reply is parsed into cloud.p_reserves before the
    /// flag is set.
    /// </summary>
    public void ongrok(string s)
    {
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        cloud.parsereserves(s, false);
        getrok = 1;
    }
    public void ongrerr(string s)
    {
        Debug.LogError("ongrerr:" + s);
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
        getrok = -1;
    }
    public void ongrook(string s)
    {
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        cloud.parserooms(s);
        getroomsok = 1;
    }
    public void ongroerr(string s)
    {
        Debug.LogError("ongroerr:" + s);
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
        getroomsok = -1;
    }
    /// <summary>
    /// Shows are also sorted by date after parsing, so the checks below walk them in date order.
    /// </summary>
    public void ongsok(string s)
    {
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        cloud.parseshows(s);
        cloud.sortshowbydate();
        getshowok = 1;
    }
    public void ongserr(string s)
    {
        Debug.LogError("ongserr:" + s);
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
        getshowok = -1;
    }

    /// <summary>
    /// Each request follows the same steps: reset its flag, attach handlers, issue the call, then
    /// yield until the flag (and, for the case requests, the stop flag) changes. It then takes
    /// either an early exit that restores the buttons or the shared ending.
    /// </summary>
    IEnumerator process()
    {
        results.text = "En cours...";

        getroomsok = 0;
        // WaitUntil re-evaluates the lambda every frame, so getrooms is called again each frame
        // until it returns a non-negative value. Here the handlers are attached only after the
        // call has been accepted.
        yield return new WaitUntil(() => cloud.getrooms(login.loginowner, true) >= 0);
        cloud.OnSuccess += ongrook;
        cloud.OnError += ongroerr;
        yield return new WaitUntil(() => getroomsok != 0);
        // Failure to load rooms or shows ends the run without the final "Terminé" line.
        if (getroomsok < 0)
        {
            results.text = "Erreur à la récupération de la liste des salles";
            Debug.LogError("Erreur à la récupération de la liste des salles");
            doitbutton.SetActive(true);
            stopbutton.SetActive(false);
            yield break;
        }

        // For shows, the handlers are attached before the request is issued.
        cloud.OnSuccess += ongsok;
        cloud.OnError += ongserr;
        getshowok = 0;
        yield return new WaitUntil(() => cloud.getshows(login.loginowner, true) >= 0);
        yield return new WaitUntil(() => getshowok != 0);
        if (getshowok < 0)
        {
            results.text = "Erreur à la récupération de la liste des spectacles";
            Debug.LogError("Erreur à la récupération de la liste des spectacles");
            doitbutton.SetActive(true);
            stopbutton.SetActive(false);
            yield break;
        }

        switch (type.value)
        {
            case 0:
                results.text += "\nVérification du journal des transactions...";

                cloud.OnSuccess += ongtook;
                cloud.OnError += ongtoerr;
                gettok = 0;
                yield return new WaitUntil(() => cloud.gettransactions(login.loginowner, true) >= 0);
                yield return new WaitUntil(() => gettok != 0 || pleasestop);
                if (pleasestop)
                {
                    results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                    results.text += "\n<color=#ff0000ff>Terminé</color>";
                    doitbutton.SetActive(true);
                    stopbutton.SetActive(false);
                    yield break;
                }
                if (gettok < 0)
                {
                    results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
                    Debug.LogError("Erreur à la récupération de la liste des transactions");
                    results.text += "\n<color=#ff0000ff>Terminé avec erreur</color>";
                    doitbutton.SetActive(true);
                    stopbutton.SetActive(false);
                    yield break;
                }
                int ok = 0;
                // Starts at index 1, so entry 0 is never checked. An entry counts as intact only
                // when both stored hashes equal their computed counterparts.
                for (int i = 1; i < cloud.p_journaux.Count; i++)
                {
                    if (cloud.p_journaux[i].computedmd5 == cloud.p_journaux[i].md5 && cloud.p_journaux[i].computedmd5bis == cloud.p_journaux[i].md5bis)
                        ok++;
                }
                // With 5 journal entries, 4 are analysed. With an empty list, analysed and ok are
                // both 0, so the check reports success.
                int analysed = Math.Max(cloud.p_journaux.Count - 1, 0);
                results.text += "\n" + analysed.ToString() + " élément analysés, " + (analysed - ok).ToString() + " éléments corrompus";
                if (ok == analysed)
                {
                    results.text += "\n<color=#008000ff>Vérification réalisée avec succès, intégrité de la liste des transactions confirmée</color>";
                }
                else
                    results.text += "\n<color=#800000ff>Echec de la vérification, liste des transactions corrompue</color>";
                break;
            case 1:
                results.text += "\nVérification des doublons dans les réservations...";
                getrok = 0;
                // Builds a filter such as "showid=3 or showid=7" from shows dated later than now
                // minus 31 days.
                string showids = "";
                for (int i = 0; i < cloud.p_shows.Count; i++)
                {
                    if (cloud.p_shows[i].dt > DateTime.Now - new TimeSpan(31, 0, 0, 0))
                    {
                        if (showids.Length > 0)
                            showids += " or ";
                        showids += "showid=" + cloud.p_shows[i].id.ToString();
                    }
                }
                int ndbl = 0;
                // Cleared first so that, when no show is recent, the report counts 0 reservations
                // instead of a leftover list.
                cloud.p_reserves.Clear();
                if (showids.Length > 0)
                {
                    cloud.OnSuccess += ongrok;
                    cloud.OnError += ongrerr;
                    yield return new WaitUntil(() => cloud.getreserves2(showids, login.loginowner, true) >= 0);
                    yield return new WaitUntil(() => getrok != 0 || pleasestop);
                    if (pleasestop)
                    {
                        results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                        results.text += "\n<color=#ff0000ff>Terminé</color>";
                        doitbutton.SetActive(true);
                        stopbutton.SetActive(false);
                        yield break;
                    }
                    if (getrok < 0)
                    {
                        results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des réservations</color>";
                        Debug.LogError("Erreur à la récupération de la liste des réservations");
                        results.text += "\n<color=#ff0000ff>Terminé avec erreur</color>";
                        doitbutton.SetActive(true);
                        stopbutton.SetActive(false);
                        yield break;
                    }
                    // Pairwise comparison of every reservation with each later one; the stop flag
                    // is checked once per outer row.
                    for (int i = 0; i < cloud.p_reserves.Count; i++)
                    {
                        if (pleasestop)
                        {
                            results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                            results.text += "\n<color=#ff0000ff>Terminé</color>";
                            doitbutton.SetActive(true);
                            stopbutton.SetActive(false);
                            yield break;
                        }
                        for (int j = i + 1; j < cloud.p_reserves.Count; j++)
                        {
                            // Origins are compared on their common prefix length. For example,
                            // "AB12" and "AB1234" give l=4 and match, while an empty origin gives
                            // l=0 and never matches.
                            int l1 = cloud.p_reserves[i].origin.Length;
                            int l2 = cloud.p_reserves[j].origin.Length;
                            int l=Math.Min(l1, l2);
                            string s1 = cloud.p_reserves[i].origin.Substring(0, l);
                            string s2 = cloud.p_reserves[j].origin.Substring(0, l);
                            // A duplicate also needs both reservations unrefunded (empty
                            // refunded), identical types strings and the same show id.
                            if (cloud.p_reserves[i].refunded=="" && cloud.p_reserves[j].refunded == "" && l > 0 && s1 == s2 && cloud.p_reserves[i].types == cloud.p_reserves[j].types && cloud.p_reserves[i].showid == cloud.p_reserves[j].showid)
                            {
                                int showpos = cloud.getshowposfromid(cloud.p_reserves[i].showid);
                                // A matching pair whose show is not found in p_shows is neither
                                // reported nor counted.
                                if (showpos >= 0)
                                {
                                    results.text += "\n<color=#ff0000ff>Doublon trouvé (" + cloud.p_reserves[i].id.ToString() + "," + cloud.p_reserves[j].id.ToString() + ") : " + cloud.p_reserves[i].firstname + " " + cloud.p_reserves[i].lastname + " " + fullshowname(showpos) + " [" + cloud.p_reserves[i].origin + "]</color>";
                                    ndbl++;
                                    // Stops at the first partner, so each reservation is reported
                                    // at most once as the left element. Three identical
                                    // reservations give two reports, (0,1) and (1,2).
                                    break;
                                }
                            }
                        }
                    }
                }
                results.text += "\n" + cloud.p_reserves.Count.ToString() + " élément analysés, " + ndbl.ToString() + " doublons de réservations trouvés";
                if (ndbl == 0)
                {
                    results.text += "\n<color=#008000ff>Vérification réalisée avec succès, pas de doublon trouvé dans les réservations</color>";
                }
                else
                    results.text += "\n<color=#800000ff>Echec de la vérification, doublon(s) trouvé(s)</color>";
                break;
            case 2:
                results.text += "\nVérification de la validité des références aux tarifs dans les réservations (position tarif>nombre de tarifs) ...\r\n";
                cloud.OnSuccess += ongrok;
                cloud.OnError += ongrerr;
                getrok = 0;
                // Passes the filter string "true" rather than a list of show ids as in the
                // duplicate check.
                yield return new WaitUntil(() => cloud.getreserves2("true", login.loginowner, true) >= 0);
                yield return new WaitUntil(() => getrok != 0 || pleasestop);
                if (pleasestop)
                {
                    results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                    results.text += "\n<color=#ff0000ff>Terminé</color>";
                    doitbutton.SetActive(true);
                    stopbutton.SetActive(false);
                    yield break;
                }
                if (getrok < 0)
                {
                    results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des réservations</color>";
                    Debug.LogError("Erreur à la récupération de la liste des réservations");
                    results.text += "\n<color=#ff0000ff>Terminé avec erreur</color>";
                    doitbutton.SetActive(true);
                    stopbutton.SetActive(false);
                    yield break;
                }
                int nerr = 0;
                for (int i = 0; i < cloud.p_reserves.Count; i++)
                {
                    if (pleasestop)
                    {
                        results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                        results.text += "\n<color=#ff0000ff>Terminé</color>";
                        doitbutton.SetActive(true);
                        stopbutton.SetActive(false);
                        yield break;
                    }
                    int id = cloud.p_reserves[i].showid;
                    int pos = cloud.getshowposfromid(id);
                    // Reservations whose show cannot be located are skipped without being
                    // reported.
                    if (pos >= 0 && pos < cloud.p_shows.Count)
                    {
                        // Both strings are semicolon-separated; each entry of types is read as an
                        // index into the prices list.
                        string[] tarifs = cloud.p_shows[pos].prices.Split(';');
                        string[] types = cloud.p_reserves[i].types.Split(';');
                        for (int t = 0; t < types.Length; t++)
                        {
                            // Trace: types "" splits to [""]; TryParse fails and leaves 0; the
                            // condition keeps 0 because types is empty; index 0 is valid because
                            // Split always yields at least one price. With types "1;x" and prices
                            // "10;12", "1" passes and "x" becomes -1 and is reported. With types
                            // "3", 3 >= 2 is reported.
                            int tarif = -1;
                            if (!int.TryParse(types[t], out tarif) && cloud.p_reserves[i].types != "")
                                tarif = -1;
                            if (tarif < 0 || tarif >= tarifs.Length)
                            {
                                results.text += "<color=#ff0000ff>Erreur de référence au tarif #" + tarif.ToString() + "pour le spectacle:" + id.ToString() + " id resa:" + cloud.p_reserves[i].id.ToString() + "</color>\r\n";
                                nerr++;
                            }
                        }
                    }
                }
                // The analysed count is reservations, while nerr counts individual type entries,
                // so nerr can exceed it.
                results.text += "\n" + cloud.p_reserves.Count.ToString() + " élément analysés, " + nerr.ToString() + " erreurs de références trouvés";
                if (nerr == 0)
                {
                    results.text += "\n<color=#008000ff>Vérification réalisée avec succès, pas d'erreur de référence trouvée dans les réservations</color>";
                }
                else
                    results.text += "\n<color=#800000ff>Echec de la vérification, erreur(s) trouvée(s)</color>";

                break;
            case 3:
                results.text += "\nVérification des doublons de spectacle (même salle, même date, même heure)...\r\n";
                int nerrd = 0;
                // Compares each pair of shows that are both dated within the last 31 days; a
                // duplicate needs exactly equal DateTime values and the same room.
                for (int i = 0; i < cloud.p_shows.Count; i++)
                {
                    if (cloud.p_shows[i].dt > DateTime.Now - new TimeSpan(31, 0, 0, 0))
                    {
                        for (int j = i + 1; j < cloud.p_shows.Count; j++)
                        {
                            if (cloud.p_shows[j].dt > DateTime.Now - new TimeSpan(31, 0, 0, 0))
                            {
                                if (pleasestop)
                                {
                                    results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                                    results.text += "\n<color=#ff0000ff>Terminé</color>";
                                    doitbutton.SetActive(true);
                                    stopbutton.SetActive(false);
                                    yield break;
                                }
                                if (cloud.p_shows[i].dt == cloud.p_shows[j].dt && cloud.p_shows[i].room == cloud.p_shows[j].room)
                                {
                                    results.text += "<color=#ff0000ff>Doublon trouvé [" + cloud.p_shows[i].showname + "] [" + cloud.p_shows[i].dt.ToString() + "]: spectacles:" + cloud.p_shows[i].id.ToString() + " et " + cloud.p_shows[j].id.ToString() + "</color>\r\n";
                                    nerrd++;
                                }
                            }
                        }
                    }
                }
                // The analysed count is all shows, including older ones that were never compared.
                results.text += "\n" + cloud.p_shows.Count.ToString() + " élément analysés, " + nerrd.ToString() + " erreurs de doublons trouvés";
                if (nerrd == 0)
                {
                    results.text += "\n<color=#008000ff>Vérification réalisée avec succès, pas d'erreur de doublon trouvée dans les spectacles</color>";
                }
                else
                    results.text += "\n<color=#800000ff>Echec de la vérification, erreur(s) trouvée(s)</color>";
                break;
        }

        // Reached only on normal completion of a case or for an unhandled dropdown value; every
        // early exit returns before this.
        results.text += "\nTerminé";
        doitbutton.SetActive(true);
        stopbutton.SetActive(false);
    }
    /// <summary>
    /// pos must be a valid index into p_shows. The show's room is found by id in p_rooms, and the
    /// date is formatted with French culture rules.
    /// </summary>
    string fullshowname(int pos)
    {
        return cloud.p_shows[pos].showname + " " + getroominfos(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[pos].room)]) + " " + cloud.p_shows[pos].dt.ToString(new System.Globalization.CultureInfo("fr-FR"));
    }

    string getroominfos(pcloud.p_room R)
    {
        return R.shortname;
    }
}
