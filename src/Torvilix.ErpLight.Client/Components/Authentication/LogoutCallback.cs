/*
 * Routed page whose only job is to finish sign-out through the authentication service when it
 * initialises.
 */
using Microsoft.AspNetCore.Components;

namespace Torvilix.ErpLight.Client.Components.Authentication;

[Route("/authentication/logout-callback")]
public sealed class LogoutCallback : AuthenticationComponent
{
    protected override void OnInitialized()
    {
        AuthenticationService.FinishLogOut();
    }
}
