/*
 * Sign-in and sign-out are each split into start and finish steps; user changes arrive as an
 * observable.
 */
namespace Torvilix.ErpLight.Client.Services.Authentication;

public interface IAuthenticationService
{
    IObservable<AuthenticatedUser> UserChanged { get; }

    AuthenticatedUser? GetCurrentUser();

    Task StartLogIn();

    Task FinishLogIn();

    Task StartLogOut();

    void FinishLogOut();
}
