/*
 * Checks sign-in, sign-out and roles through the base context's SignIn with different logins. One
 * test checks the signed-in user's roles and that the API answers with the token. Another renders
 * Logout and checks the token left local storage and is rejected by the server. It then follows
 * the logout redirect to LogoutCallback and expects no user. The last test renders the whole App
 * at /assemblies for a login without the editor role and expects the access-denied text instead of
 * the page.
 */
using System.Net;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Torvilix.ErpLight.Client;
using Torvilix.ErpLight.Client.Components.Authentication;
using Torvilix.ErpLight.Client.Services.Authentication;

namespace Torvilix.ErpLight.Tests.Jobs;

public class SignInJobTests : ErpLightTestContext
{
    [Fact]
    public async Task Sign_in_through_keycloak_gives_the_user_and_the_api_accepts_the_token()
    {
        await SignIn("ben");

        var user = Services.GetRequiredService<IAuthenticationService>().GetCurrentUser()!;
        Assert.Contains("editor", user.UserInfo.Roles);
        Assert.DoesNotContain("admin", user.UserInfo.Roles);
        Assert.NotEmpty(await Services.GetRequiredService<Client.Services.Api.ApiService>().GetShiftPlans());
    }

    [Fact]
    public async Task Sign_out_revokes_the_token_and_clears_the_user()
    {
        await SignIn("ben");
        // The token is read before logout so the server's refusal of it can be shown afterwards.
        string token = Services.GetRequiredService<IAuthenticationService>().GetCurrentUser()!.Token.AccessToken!;
        var navigation = Services.GetRequiredService<NavigationManager>();

        Render<Logout>().WaitForAssertion(() => Assert.Contains("keycloak/logout", navigation.Uri));
        Assert.False(await Services.GetRequiredService<ILocalStorageService>().ContainKeyAsync("access_token"));
        using var api = new HttpClient { BaseAddress = new Uri(BaseUrl + "api/") };
        api.DefaultRequestHeaders.Authorization = new("Bearer", token);
        // Unauthorized here shows the server revoked the token, not only that the client dropped
        // it.
        Assert.Equal(HttpStatusCode.Unauthorized, (await api.GetAsync("shiftplans")).StatusCode);

        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // Redirects are not followed, so the Location of the logout answer can be handed to
        // NavigationManager as the browser would land on it.
        navigation.NavigateTo((await http.GetAsync(navigation.Uri)).Headers.Location!.ToString());
        Render<LogoutCallback>();
        Assert.Null(Services.GetRequiredService<IAuthenticationService>().GetCurrentUser());
    }

    [Fact]
    public async Task A_page_refuses_a_user_without_role_editor()
    {
        await SignIn("gast");
        Services.GetRequiredService<NavigationManager>().NavigateTo("/assemblies");

        var app = Render<App>();

        // The longer timeout covers authorization and routing in the full App.
        app.WaitForAssertion(() => Assert.Contains("Keine Zugriffsrechte", app.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Ausstehende Importe", app.Markup);
    }
}
