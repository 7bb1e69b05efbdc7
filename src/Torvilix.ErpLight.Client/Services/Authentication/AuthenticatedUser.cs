/*
 * Pairs a signed-in user's profile with the token response issued for that session.
 */
namespace Torvilix.ErpLight.Client.Services.Authentication;

public record AuthenticatedUser(UserInfo UserInfo, TokenResponse Token);
