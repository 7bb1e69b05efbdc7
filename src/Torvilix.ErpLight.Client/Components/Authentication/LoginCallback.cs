/*
 * A route page for the sign-in callback; when it loads, it leaves finishing the login to the
 * authentication service.
 */
using Microsoft.AspNetCore.Components;

namespace Torvilix.ErpLight.Client.Components.Authentication;

[Route("/authentication/login-callback")]
public sealed class LoginCallback : AuthenticationComponent
{
    protected override async Task OnInitializedAsync()
    {
        await AuthenticationService.FinishLogIn();
    }
}
