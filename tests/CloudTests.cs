/*
 * Checks signing in and a round trip to the cloud store. The first test signs in directly, then
 * checks that login's static fields keep the account and that the login screen has closed. The
 * second test tries a wrong password and then an empty one, and checks that neither changes the
 * signed-in owner. The third test seeds a global value, then has the testpcloud screen write the
 * value and read it back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CloudTests
{
    [Fact]
    public void SignInKeepsTheAccountAndOpensTheMenu()
    {
        int owner = Harness.NewOwner();
        Harness.SignIn(owner, "ALL;ACTOR");
        Harness.Frames(1);
        Assert.Equal(owner, login.loginowner);
        Assert.Equal("ALL;ACTOR", login.loginstatus);
        // A closed screen is detected here by Player.Find throwing ArgumentException.
        Assert.Throws<ArgumentException>(() => Player.Find("login"));
    }

    [Fact]
    public void SignInRefusesAWrongPasswordAndAnEmptyField()
    {
        int owner = Harness.NewOwner();
        Harness.Add(owner, "users", ("name", "r" + owner), ("password", "good"), ("status", "ALL"));
        int before = login.loginowner;
        Harness.Run("open login", "set username r" + owner, "set password bad", "press login.onlogin");
        Harness.Until(() => Harness.Get<Text>("message").text.StartsWith("Connexion refusée"));
        // Set with no value empties the password field; the empty-field message is checked at
        // once, without waiting for a reply.
        Harness.Run("set password", "press login.onlogin");
        Assert.Equal("Veuillez saisir l'identifiant et le mot de passe", Harness.Get<Text>("message").text);
        // Thirty frames give a late answer time to change the owner before the owner is compared.
        Harness.Frames(30);
        Assert.Equal(before, login.loginowner);
        Assert.NotNull(Player.Find("login"));
    }

    [Fact]
    public void CloudCheckWritesThenReadsTheValue()
    {
        // The global is seeded with a value other than Abcd1234, so reading Abcd1234 back shows
        // that the write reached the store.
        Harness.Post("setglobal", ("name", "toto"), ("value", "before"));
        Harness.Run("open testpcloud", "press testpcloud.ontestwriteglobal");
        Harness.Until(() => Harness.log.ToString().Contains("onwok:ok"));
        Harness.Run("press testpcloud.ontestreadglobal");
        Harness.Until(() => Harness.log.ToString().Contains("onrok:Abcd1234"));
    }
}
