using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class LoginTests
{
    private static string Anmeldename(int mitarbeiter) => Scalar("Select Anmeldename from mitarbeiter where ID=@ID", ("@ID", mitarbeiter)).ToString();

    [Fact]
    public void An_employee_logs_in_with_a_hashed_or_a_plain_password()
    {
        // Stored form is "~X" plus the upper-case MD5 hex of "USERPW" followed by the password.
        // Logging in with the plain "geheim" must match it.
        int gehasht = Mitarbeiter("~X" + clMD5.GetMd5Hash("USERPWgeheim").ToUpper());
        int klar = Mitarbeiter("klartext");
        var login = new clMitarbeiterLogin();

        var angemeldet = login.Anmelden(Anmeldename(gehasht), "geheim");
        Assert.Equal((true, gehasht, "Erika"), (angemeldet.AnmeldungErfolgreich, angemeldet.ID, angemeldet.Vorname));
        Assert.False(login.Anmelden(Anmeldename(gehasht), "falsch").AnmeldungErfolgreich);
        Assert.True(login.Anmelden(Anmeldename(klar), "klartext").AnmeldungErfolgreich);
        // Plain passwords compare case-sensitively.
        Assert.False(login.Anmelden(Anmeldename(klar), "Klartext").AnmeldungErfolgreich);
        // An empty password never logs in here.
        Assert.False(login.Anmelden(Anmeldename(Mitarbeiter()), "").AnmeldungErfolgreich);
        // An unknown login name gives ID 0.
        Assert.Equal(0, login.Anmelden(Unique("unbekannt"), "geheim").ID);
    }

    [Fact]
    public void An_online_account_is_saved_logs_in_is_found_and_changes_its_password()
    {
        int adresse = Adresse();
        var name = Unique("kunde");
        var konten = new clOnlineAccountManager();

        // The trailing space is dropped: logging in and the stored Anmeldename use the bare name.
        int id = konten.UserSpeichern(adresse, 0, 0, true, name + " ", false);
        // True marks the password as new, read back as PasswortNeu.
        konten.ChangePasswort(id, "erstes", true);

        var anmeldung = konten.LoginAdresse(name, "erstes");
        Assert.Equal((true, true, adresse, id), (anmeldung.Erfolgreich, anmeldung.PasswortNeu, anmeldung.AdressID, anmeldung.ID));
        Assert.False(konten.LoginAdresse(name, "zweites").Erfolgreich);
        var gefunden = konten.GetLoginFromAdress(adresse);
        Assert.Equal((id, name, true), (gefunden.ID, gefunden.Anmeldename, gefunden.Aktiv));

        // Saving an existing id returns it. Inactive, the account no longer logs in.
        Assert.Equal(id, konten.UserSpeichern(adresse, 0, id, false, name, false));
        Assert.False(konten.LoginAdresse(name, "erstes").Erfolgreich);
    }

    [Fact]
    public void An_online_account_may_not_take_an_employee_or_another_account_name()
    {
        var konten = new clOnlineAccountManager();
        var name = Unique("kunde");
        konten.UserSpeichern(Adresse(), 0, 0, true, name, false);

        // A name already taken, by an account or an employee login, gives 0.
        Assert.Equal(0, konten.UserSpeichern(Adresse(), 0, 0, true, name, false));
        Assert.Equal(0, konten.UserSpeichern(Adresse(), 0, 0, true, Anmeldename(Mitarbeiter()), false));
    }
}
