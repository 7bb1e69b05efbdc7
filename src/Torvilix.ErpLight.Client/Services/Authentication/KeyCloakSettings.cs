namespace Torvilix.ErpLight.Client.Services.Authentication;

/// <summary>
/// Holds all relevant information used when working with KeyCloak for OIDC authentication in our app.
/// </summary>
public record KeyCloakSettings
{
    /// <summary>
    /// The section name inside "appsettings.json".
    /// </summary>
    public const string Name = "KeyCloak";

    /// <summary>
    /// See: https://openid.net/specs/openid-connect-core-1_0.html#ClientAuthentication
    /// </summary>
    public required string ClientId { get; init; }

    /// <summary>
    /// Base-address where KeyCloak can be found.
    /// </summary>
    public required string BaseAddress { get; init; }
}
