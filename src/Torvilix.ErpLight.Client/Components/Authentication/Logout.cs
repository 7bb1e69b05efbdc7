/*
 * A route page that starts the sign-out flow through the authentication service as soon as it
 * loads.
 */
using Microsoft.AspNetCore.Components;

namespace Torvilix.ErpLight.Client.Components.Authentication;

[Route("/authentication/logout")]
public sealed class Logout : AuthenticationComponent
{
    protected override async Task OnInitializedAsync()
    {
        await AuthenticationService.StartLogOut();
    }
}
