/*
 * Checks that both fields are filled, then sends the sign-in through pcloud and listens to its two
 * events for that request only. Whichever reply comes detaches both handlers, and only a success
 * stores id, owner and status and opens scene 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Sign-in screen (scene 0). The account's id, owner and rights are kept in the static fields that
/// the other screens read; only a successful sign-in sets them, then the menu (scene 1) opens.
/// </summary>
public class login : MonoBehaviour
{
    public static int loginid;
    public static int loginowner;
    public static string loginstatus;

    public InputField username;
    public InputField password;
    public Text message;
    public pcloud cloud;

    public void onlogin()
    {
        if (username.text.Length == 0 || password.text.Length == 0)
        {
            message.text = "Veuillez saisir l'identifiant et le mot de passe";
            return;
        }
        message.text = "Connexion en cours...";
        // The handlers go on before the call, so the reply finds them when it is raised in a later
        // frame.
        cloud.OnSuccess += onloginok;
        cloud.OnError += onloginerr;
        if (cloud.getlogin(username.text, password.text) < 0)
        {
            // Another request is pending, so the handlers come off again and do not take that
            // request's reply.
            cloud.OnSuccess -= onloginok;
            cloud.OnError -= onloginerr;
            message.text = "Une requête est déjà en cours, réessayez";
        }
    }

    public void onloginok(string s)
    {
        cloud.OnSuccess -= onloginok;
        cloud.OnError -= onloginerr;
        Dictionary<string, string> fields = pcloud.parsefields(s);
        // A reply without id or owner throws here, and the message stays on "Connexion en
        // cours...".
        loginid = int.Parse(fields["id"]);
        loginowner = int.Parse(fields["owner"]);
        loginstatus = fields.GetValueOrDefault("status", "");
        message.text = "";
        SceneManager.LoadScene(1);
    }

    public void onloginerr(string s)
    {
        cloud.OnSuccess -= onloginok;
        cloud.OnError -= onloginerr;
        Debug.LogError("onloginerr:" + s);
        message.text = "Connexion refusée : identifiant ou mot de passe incorrect";
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
