/*
 * Base class for the authentication pages and widgets below; it gives each of them injected
 * navigation and authentication services.
 */
using Torvilix.ErpLight.Client.Services.Authentication;
using Microsoft.AspNetCore.Components;

namespace Torvilix.ErpLight.Client.Components.Authentication;

public abstract class AuthenticationComponent : ComponentBase
{
    [Inject]
    public required NavigationManager NavigationManager { get; set; }
    [Inject]
    public required IAuthenticationService AuthenticationService { get; set; }
}
