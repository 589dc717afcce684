using TelviMex.Core.Models;
using TelviMex.Core.Verbindungen;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Core.Tests;

public class MasterDataTests
{
    [Fact]
    public void Company_data_is_saved_once_and_loaded_with_placeholders_when_missing()
    {
        // Emptied first, since the test expects the placeholders and exactly one row afterwards.
        Scalar("Delete from Mandant");
        var mandant = new clMandant();
        // Without a row, placeholders "Firma" and "PLZ" and an empty Bild come back.
        Assert.Equal(("Firma", "PLZ", ""), (mandant.LoadMandant().Firma, mandant.LoadMandant().PLZ, mandant.LoadMandant().Bild));

        mandant.SaveMandant(new clTemplateMandant { Firma = "Muster GmbH", PLZ = "10115", Ort = "Berlin" });
        // The second save overwrites the same row. Fields left unset, such as Telefon, load as "".
        mandant.SaveMandant(new clTemplateMandant { Firma = "Muster AG", PLZ = "10115", Ort = "Berlin", URL = "https://muster.example" });

        var geladen = mandant.LoadMandant();
        Assert.Equal(("Muster AG", "10115", "https://muster.example", ""), (geladen.Firma, geladen.PLZ, geladen.URL, geladen.Telefon));
        Assert.Equal(1L, Scalar("Select Count(*) from Mandant"));
    }

    [Fact]
    public void An_address_of_the_manager_database_is_taken_over_with_its_contacts_and_refreshed()
    {
        // The manager columns Plz-Postfach and E-Mail map to Plz_Postfach and EMail.
        int fremd = InsertManager("Insert Into adressen (Suchbegriff,Firma1,Ort,`Plz-Postfach`,`E-Mail`) VALUES ('MUSTER','Muster GmbH','Berlin','10001','info@muster.example')");
        int max = InsertManager("Insert Into Ansprechpartner (Adresse,Vorname,Name,EMail) VALUES (@A,'Max','Muster','max@muster.example')", ("@A", fremd));
        InsertManager("Insert Into Ansprechpartner (Adresse,Vorname,Name) VALUES (@A,'Eva','Muster')", ("@A", fremd));
        // Two orders of Art 12 with 120 and 60 minutes. The cancelled one is left out, so
        // WavMinuten is 120, not 180.
        InsertManager("Insert Into Auftrag (Adresse1,Art,inc_Min,storniert) VALUES (@A,12,120,0)", ("@A", fremd));
        InsertManager("Insert Into Auftrag (Adresse1,Art,inc_Min,storniert) VALUES (@A,12,60,1)", ("@A", fremd));
        var sync = new cl_AdressenSync();

        var intern = sync.adresse_uebernehmen(fremd.ToString());

        Assert.Equal(("Muster GmbH", "Berlin", "10001", "info@muster.example", 120),
            ((string)Scalar("Select Firma1 from adressen where ID=@ID", ("@ID", intern)), (string)Scalar("Select Ort from adressen where ID=@ID", ("@ID", intern)),
             (string)Scalar("Select Plz_Postfach from adressen where ID=@ID", ("@ID", intern)), (string)Scalar("Select EMail from adressen where ID=@ID", ("@ID", intern)),
             Convert.ToInt32(Scalar("Select WavMinuten from adressen where ID=@ID", ("@ID", intern)))));
        // Both contacts are taken over, including the one without mail.
        Assert.Equal(2L, Scalar("Select Count(*) from ansprechpartner where adresse=@A", ("@A", intern)));

        InsertManager("Update adressen set Ort='Hamburg' where Adresse=@A", ("@A", fremd));
        InsertManager("Delete from Ansprechpartner where Zaehler=@Z", ("@Z", max));
        // With the internal id given, that address is refreshed instead of a new one made.
        Assert.Equal(intern, sync.adresse_uebernehmen(fremd.ToString(), intern));

        Assert.Equal("Hamburg", Scalar("Select Ort from adressen where ID=@ID", ("@ID", intern)));
        // The contact deleted in the manager database goes too, so the remaining one is found.
        Assert.Equal("Eva", Scalar("Select Vorname from ansprechpartner where adresse=@A", ("@A", intern)));
        // An unknown manager address gives "".
        Assert.Equal("", sync.adresse_uebernehmen(int.MaxValue.ToString()));
        // With "0" and an internal id, that id comes back.
        Assert.Equal(intern, sync.adresse_uebernehmen("0", intern));
    }

    [Fact]
    public void The_connections_of_an_address_form_a_tree_that_saves_only_changed_entries()
    {
        int adresse = Adresse();
        var verbindungen = new clVerbindungManager();

        // A new address starts with one root entry, named from "ADR", with no pending changes.
        var wurzel = Assert.Single(verbindungen.GetList(adresse));
        Assert.StartsWith("ADR", wurzel.Bezeichnung);
        Assert.Empty(wurzel.Changes);
        int ordner = verbindungen.CreateFolder(adresse, wurzel.ID, "Server");
        int verbindung = verbindungen.CreateConnection(adresse, ordner);
        // Folders are not counted: one folder and one connection give 1.
        Assert.Equal(1, verbindungen.GetCountVerbindungen(adresse));

        var liste = verbindungen.GetList(adresse);
        var eintrag = liste.Single(v => v.ID == verbindung);
        eintrag.Inhalt = "rdp://server";
        eintrag.Parent = null;
        // Changed in the database meanwhile. The folder's entry in liste is unchanged, so saving
        // must not overwrite this.
        Insert("Update VerbindungenNeu set Bezeichnung='anderswo geaendert' where ID=@ID", ("@ID", ordner));
        verbindungen.SaveChanges(liste.ToArray());

        // Saving clears the pending changes.
        Assert.Empty(eintrag.Changes);
        var neu = verbindungen.GetList(adresse);
        Assert.Equal(("rdp://server", (int?)null), (neu.Single(v => v.ID == verbindung).Inhalt, neu.Single(v => v.ID == verbindung).Parent));
        Assert.Equal("anderswo geaendert", neu.Single(v => v.ID == ordner).Bezeichnung);

        verbindungen.Loeschen(verbindung);
        Assert.Equal(0, verbindungen.GetCountVerbindungen(adresse));
    }
}
