/*
 * Edits a user record in a form. OnEnable copies theuser into the input fields and decrypts the
 * password; onok writes the fields back and encrypts the password before returning to the users
 * panel and raising OnOk. Update adapts the canvas reference resolution to the screen orientation,
 * shows SMS errors left in mainstats, and enables the buttons from the field contents.
 * sendsmsinvitation sends the email and password by SMS through cloud, using one-shot handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class userprops : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Initial extents taken from the canvas scaler; Update overwrites them every frame.
        cse.x = cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;
    }

    public event _OnOk OnOk;
    public delegate void _OnOk();
    public event _OnCancel OnCancel;
    public delegate void _OnCancel();
    public pcloud.p_user theuser;
    public bool thisiscreation;

    public GameObject okbutton;
    public GameObject propsobj;
    public dlgbox dlg;
    public GameObject sendinvitationsmsbutton;
    public CanvasScaler cs;
    public thezoom tz;
    public Vector2 cse;
    public GameObject userprop;
    public GameObject users;
    public pcloud cloud;
    public InputField lastname;
    public InputField firstname;
    public InputField email;
    public InputField phone;       
    public InputField postaladdr;
    public InputField pw;
    public InputField titre;
    public InputField nationalite;
    public InputField numss;
    public InputField numcongespectacle;
    public InputField datenaissance;
    public InputField lieunaissance;

    public status status;

    public void onok()
    {
        theuser.firstname = firstname.text;
        theuser.lastname = lastname.text;
        theuser.email = email.text;
        theuser.phone = phone.text;
        theuser.postaladd=postaladdr.text;
        theuser.titre=titre.text;
        theuser.nationalite=nationalite.text;
        theuser.numss=numss.text;
        theuser.numcongesspectacle=numcongespectacle.text;
        theuser.datenaissance=datenaissance.text;
        theuser.lieunaissance=lieunaissance.text;
        theuser.status = status.getui();
        string crypted = "";
        // The password field is stored only in its encrypted form in theuser.pw.
        cloud.CryptString(pw.text, ref crypted, 0);
        theuser.pw = crypted;
        userprop.SetActive(false);
        users.SetActive(true);
        if (OnOk != null)
            OnOk();
    }

    public void oncancel()
    {
        users.SetActive(true);
        userprop.SetActive(false);
        if (OnCancel != null)
            OnCancel();
    }

    private void OnEnable()
    {
        // theuser must be assigned before this panel is enabled, since every field is read from it
        // here.
        firstname.text = theuser.firstname;
        lastname.text = theuser.lastname;
        email.text = theuser.email;
        phone.text = theuser.phone;
        postaladdr.text = theuser.postaladd;
        titre.text = theuser.titre;
        nationalite.text = theuser.nationalite;
        numss.text = theuser.numss;
        numcongespectacle.text = theuser.numcongesspectacle;
        datenaissance.text = theuser.datenaissance;
        lieunaissance.text = theuser.lieunaissance;
        string decrypted = "";
        pcloud.DecryptString(theuser.pw, ref decrypted);
        pw.text = decrypted;
        status.refresh(theuser.status);
    }

    /// <summary>
    /// Both SMS handlers detach each other, so a later cloud reply is not routed here.
    /// </summary>
    public void onerrorsendsms(string s)
    {
        cloud.OnError -= onerrorsendsms;
        cloud.OnSuccess -= onsuccesssendsms;
        dlg.errbox("Echec");
    }
    public void onsuccesssendsms(string s)
    {
        cloud.OnError -= onerrorsendsms;
        cloud.OnSuccess -= onsuccesssendsms;
        dlg.okbox("SMS posté");
    }

    public void sendsmsinvitation()
    {
        cloud.OnError += onerrorsendsms;
        cloud.OnSuccess += onsuccesssendsms;

        // When sendsms returns a negative value, the handlers are removed at once, so they are not
        // left attached to a request that was refused.
        if (cloud.sendsms(login.loginid, phone.text,
            "Bonjour " + firstname.text + "\nMerci de ne pas répondre à ce message.\nVoici vos informations de connexion à Paradise\nIdentifiant:\n" + email.text + "\nMot de passe:\n" + pw.text,
            login.loginowner) < 0)
        {
            cloud.OnError -= onerrorsendsms;
            cloud.OnSuccess -= onsuccesssendsms;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (mainstats.sendsmserror.Length > 0)
        {
            dlg.errbox("Erreur lors de l'envoi d'un sms " + mainstats.sendsmserror);
            mainstats.sendsmserror = "";
        }
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            cse = tz.getcanvasextents(cs.gameObject.GetComponent<Canvas>());
            cs.referenceResolution = cse;

        }
        else
        {
            // In landscape, cse holds half the width while the reference resolution keeps the full
            // width. Example: extents (1600, 900) give cse (800, 900) and a reference of (1600,
            // 900).
            Vector2 extents = tz.getcanvasextents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(extents.x / 2, extents.y);
            cs.referenceResolution = new Vector2(cse.x * 2, cse.y);
        }

        // The invite button needs a phone of at least 10 characters and an email with '@' after
        // its first character.
        sendinvitationsmsbutton.SetActive(phone.text.Length>=10 && email.text.Length > 0 && email.text.IndexOf('@') > 0);
        utility.managetab(propsobj);
        // OK is available only when first name, last name and password are all non-empty.
        okbutton.SetActive(firstname.text.Length > 0 && lastname.text.Length > 0 && pw.text.Length > 0);
    }
    
}
