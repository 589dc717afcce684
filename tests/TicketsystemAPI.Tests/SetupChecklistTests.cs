using System.Net;

namespace TicketsystemAPI.Tests;

public class SetupChecklistTests
{
    [Fact]
    public async Task MissingSettingsShowTheChecklistWithItsImages()
    {
        // The empty licence key and JWT issuer make two checklist items fail, while the database
        // and JWT password items still pass.
        using var factory = new ApiFactory(("LicenseKey", ""), ("JwtConfig:Issuer", ""));
        var client = factory.CreateClient();

        var html = await client.GetStringAsync("/");

        Assert.Contains("<div class=\"item error\"><img src=\"./no_complete/circle-error.png\"><h3>Lizenzschlüssel hinterlegt</h3></div>", html);
        Assert.Contains("<div class=\"item success\"><img src=\"./no_complete/circle-success.png\"><h3>Datenbankverbindung Ticketsystem</h3></div>", html);
        Assert.Contains("<div class=\"item error\"><img src=\"./no_complete/circle-error.png\"><h3>Sicherheit(JWT) > Firmenname</h3></div>", html);
        Assert.Contains("<div class=\"item success\"><img src=\"./no_complete/circle-success.png\"><h3>Sicherheit(JWT) > Passwort</h3></div>", html);
        // The images named in the checklist must be served as PNG from the relative folder that
        // the HTML uses.
        foreach (var image in new[] { "/no_complete/circle-error.png", "/no_complete/circle-success.png" })
        {
            var response = await client.GetAsync(image);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
        }
    }

    [Fact]
    public async Task StandaloneNeedsNoLicenceKeyAndCompleteSetupShowsNoChecklist()
    {
        using var standalone = new ApiFactory(("LicenseKey", ""), ("Standalone:isStandalone", "true"));
        using var licensed = new ApiFactory();

        // Both answer 404 at the root, so no checklist is shown: a standalone server needs no
        // licence key, and the default factory is fully set up.
        Assert.Equal(HttpStatusCode.NotFound, (await standalone.CreateClient().GetAsync("/")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await licensed.CreateClient().GetAsync("/")).StatusCode);
    }
}
