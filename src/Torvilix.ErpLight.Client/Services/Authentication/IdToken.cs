/*
 * These records hold a decoded JWT ID token, and Json.NET maps the short claim names in the header
 * and payload JSON onto them through JsonProperty attributes. All properties are init-only, so
 * ParseIdToken sets them once.
 */
using Newtonsoft.Json;

namespace Torvilix.ErpLight.Client.Services.Authentication;

public record IdToken
{
    public required IdTokenHeader Header { get; init; }
    public required IdTokenPayload Payload { get; init; }
    public required string Signature { get; init; }
}


public record IdTokenHeader
{
    [JsonProperty("kid")]
    public string? KeyId { get; init; }

    [JsonProperty("typ")]
    public string? Typ { get; init; }

    [JsonProperty("alg")]
    public string? Algorithm { get; init; }
}


public record IdTokenPayload
{
    [JsonProperty("acr")]
    public string? AuthenticationMethodUsed { get; init; }

    [JsonProperty("iss")]
    public string? Issuer { get; init; }

    [JsonProperty("sub")]
    public string? Subject { get; init; }

    /// <summary>
    /// iat, auth_time and exp are seconds since the Unix epoch, as JWT defines; a claim missing
    /// from the JSON stays 0.
    /// </summary>
    [JsonProperty("iat")]
    public long IssuedAt { get; init; }

    [JsonProperty("auth_time")]
    public long AuthTime { get; init; }

    [JsonProperty("aud")]
    public string? Audience { get; init; }

    [JsonProperty("exp")]
    public long Expires { get; init; }

    [JsonProperty("jti")]
    public string? TokenIdentifier { get; init; }

    [JsonProperty("nonce")]
    public string? Nonce { get; init; }
}
