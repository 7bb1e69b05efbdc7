using Microsoft.AspNetCore.Components;

namespace Torvilix.ErpLight.Client.Components.Authentication;

[Route("/authentication/login")]
public sealed class Login : AuthenticationComponent
{
    protected override async Task OnInitializedAsync()
    {
        await AuthenticationService.StartLogIn();
    }
}
