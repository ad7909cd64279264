using System.Globalization;
using System.Resources;
using GalriVio.Client.AuthLibrary.UI.MAUI.Extensions;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Tests.Localization;

public class AuthTextsTests
{
    [Fact]
    public void Sign_in_texts_are_read_from_the_auth_resource_set()
    {
        // The sign-in pages register the auth resource set under "Auth", as LoginUIPageService does.
        var auth = new ResourceManager("GalriVio.Client.AuthLibrary.UI.MAUI.Localization.AuthResource",
            typeof(AuthServiceExtensions).Assembly);
        LocalizationService.Register("Auth", auth);
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");

        Assert.Equal("Back to Sign In", LocalizationService.GetValue("BtnBackSignIn", "Auth"));
        // A key the set does not hold reads as the key itself.
        Assert.Equal("NoSuchText", LocalizationService.GetValue("NoSuchText", "Auth"));
    }
}
