/*
 * A route page that starts sign-in when it loads. If a user is signed in afterwards, it goes to
 * the requested return address, but only when that address lies inside the app.
 */
using Microsoft.AspNetCore.Components;

namespace Torvilix.ErpLight.Client.Components.Authentication;

[Route("/authentication/login")]
public sealed class Login : AuthenticationComponent
{
    [SupplyParameterFromQuery]
    public string? ReturnUrl { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await AuthenticationService.StartLogIn();

        // The BaseUri prefix check only allows redirects to addresses inside this app; a relative
        // returnUrl is made absolute under the base first, so it passes.
        if (ReturnUrl is not null && AuthenticationService.GetCurrentUser() is not null &&
            NavigationManager.ToAbsoluteUri(ReturnUrl).ToString().StartsWith(NavigationManager.BaseUri))
            NavigationManager.NavigateTo(ReturnUrl);
    }
}
