/*
 * Renders a navigation-bar button that shows Logout when AuthorizeView reports a signed-in user
 * and Login otherwise. Clicking either button navigates to the matching authentication route. It
 * adds the current page address as an escaped returnUrl query parameter so the flow has a place to
 * come back to.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Components.Authentication;

public sealed class LogInOrOut : AuthenticationComponent
{
    private void Login()
    {
        NavigationManager.NavigateTo("authentication/login?returnUrl=" + Uri.EscapeDataString(NavigationManager.Uri));
    }

    private void Logout()
    {
        // The escaping matches Login; the relative route resolves against the app's base URI.
        NavigationManager.NavigateTo("authentication/logout?returnUrl=" + Uri.EscapeDataString(NavigationManager.Uri));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match frames between renders,
        // and the two branches use separate ranges, 1 to 9 and 10 to 18.
        builder.OpenComponent<AuthorizeView>(0);
        // The AuthenticationState argument is not read; which branch shows is the only thing that
        // depends on sign-in state.
        builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => link =>
        {
            link.OpenComponent<MudNavLink>(2);
            // An empty ActiveClass adds no class when the link matches the current page.
            link.AddComponentParameter(3, "ActiveClass", "");
            link.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudButton>(5);
                content.AddComponentParameter(6, "StartIcon", Icons.Material.Filled.Logout);
                content.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
                content.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Logout")));
                content.CloseComponent();
            }));
            link.CloseComponent();
        }));
        builder.AddAttribute(10, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => link =>
        {
            link.OpenComponent<MudNavLink>(11);
            link.AddComponentParameter(12, "ActiveClass", "");
            link.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudButton>(14);
                content.AddComponentParameter(15, "StartIcon", Icons.Material.Filled.Login);
                content.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Login));
                content.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddContent(18, "Login")));
                content.CloseComponent();
            }));
            link.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
