/*
 * Renders MainLayout with a plain body, then checks the content, a menu link and the light mode
 * image. It switches the theme through the Header button and expects the dark mode in local
 * storage. After the components are disposed and ThemeService is reset, the reloaded layout has to
 * read dark mode back from storage.
 */
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Torvilix.ErpLight.Client.Layout;
using Torvilix.ErpLight.Client.Services;

namespace Torvilix.ErpLight.Tests.Jobs;

public class StartJobTests : ErpLightTestContext
{
    [Fact]
    public async Task Layout_shows_the_page_and_the_menu_and_keeps_the_dark_mode_across_a_reload()
    {
        RenderFragment body = b => b.AddContent(0, "Seiteninhalt");
        var layout = Render<MainLayout>(p => p.Add(x => x.Body, body));
        Assert.Contains("Seiteninhalt", layout.Markup);
        Assert.NotNull(layout.Find("a[href='/worker/workers']"));
        Assert.NotNull(layout.Find("img[src*='Lightmode']"));

        layout.FindComponent<Header>().Find("button").Click();

        var storage = Services.GetRequiredService<ILocalStorageService>();
        layout.WaitForAssertion(() => Assert.NotNull(layout.Find("img[src*='Darkmode']")));
        Assert.True(await storage.GetItemAsync<bool>("darkMode"));

        await DisposeComponentsAsync();
        // Resetting ThemeService leaves storage as the only source of the dark mode, as after a
        // page reload.
        Services.GetRequiredService<ThemeService>().IsDarkMode = false;
        var reloaded = Render<MainLayout>(p => p.Add(x => x.Body, body));
        reloaded.WaitForAssertion(() => Assert.NotNull(reloaded.Find("img[src*='Darkmode']")));
    }
}
