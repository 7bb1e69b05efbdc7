/*
 * Signs in, reads the version from the server API, then renders About and waits for a licence row
 * for Newtonsoft.Json 13.0.3 under MIT and for that version in the markup.
 */
using Bunit;
using Torvilix.ErpLight.Client.Pages.About;

namespace Torvilix.ErpLight.Tests.Jobs;

public class AboutJobTests : ErpLightTestContext
{
    [Fact]
    public async Task About_page_shows_the_version_and_the_licences()
    {
        await SignIn();
        string version = await (await ServerApi()).GetStringAsync("tenantconfiguration/version");
        var cut = Render<About>();

        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tbody tr"),
            row => row.QuerySelectorAll("td").Select(td => td.TextContent.Trim()).SequenceEqual(["Newtonsoft.Json", "13.0.3", "MIT"])));
        Assert.Contains($"Version: {version}", cut.Markup);
    }
}
