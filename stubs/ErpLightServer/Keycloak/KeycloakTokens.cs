// Stand-in for Keycloak: the users of the settings and the codes and tokens it issued, kept in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;

namespace ErpLightServer.Keycloak;

public sealed record KeycloakUser(string Name, string Email, string[] Roles, string[] Tenant);

public sealed record AuthorizationCode(string Login, string RedirectUri, string Challenge, string? Nonce, DateTimeOffset Expires);

public sealed class KeycloakTokens(IConfiguration configuration)
{
    private readonly TimeSpan _accessLifetime = TimeSpan.FromSeconds(configuration.GetValue("Keycloak:AccessTokenLifetime", 300));
    private readonly TimeSpan _refreshLifetime = TimeSpan.FromSeconds(configuration.GetValue("Keycloak:RefreshTokenLifetime", 1800));
    /// <summary>
    /// ID tokens are signed with HS256 using a key made per instance, whereas Keycloak uses RS256
    /// by default and publishes its keys.
    /// </summary>
    private readonly byte[] _signingKey = RandomNumberGenerator.GetBytes(32);
    private readonly ConcurrentDictionary<string, AuthorizationCode> _codes = new();
    private readonly ConcurrentDictionary<string, (string Login, DateTimeOffset Expires)> _access = new(), _refresh = new();

    public string ClientId { get; } = configuration["Keycloak:ClientId"]!;

    public Dictionary<string, KeycloakUser> Users { get; } = configuration.GetSection("Keycloak:Users").Get<Dictionary<string, KeycloakUser>>() ?? [];

    public string CreateCode(string login, string redirectUri, string challenge, string? nonce)
    {
        string code = NewToken();
        _codes[code] = new AuthorizationCode(login, redirectUri, challenge, nonce, DateTimeOffset.UtcNow.AddMinutes(1));
        return code;
    }

    public AuthorizationCode? TakeCode(string code) =>
        _codes.TryRemove(code, out var c) && c.Expires > DateTimeOffset.UtcNow ? c : null;

    /// <summary>
    /// Taking a refresh token removes it, so each one works once; Keycloak by default lets a
    /// refresh token be reused until it expires.
    /// </summary>
    public string? TakeRefreshToken(string token) =>
        _refresh.TryRemove(token, out var g) && g.Expires > DateTimeOffset.UtcNow ? g.Login : null;

    public KeycloakUser? UserOf(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) &&
               _access.TryGetValue(header[7..].Trim(), out var g) && g.Expires > DateTimeOffset.UtcNow
            ? Users.GetValueOrDefault(g.Login)
            : null;
    }

    public void Revoke(string token)
    {
        _access.TryRemove(token, out _);
        _refresh.TryRemove(token, out _);
    }

    public object Issue(string login, string issuer, string? nonce)
    {
        DateTimeOffset now = DateTimeOffset.UtcNow;
        // Access and refresh tokens are random opaque strings checked against memory, unlike
        // Keycloak, which issues signed JWTs for both.
        string access = NewToken(), refresh = NewToken();
        _access[access] = (login, now + _accessLifetime);
        _refresh[refresh] = (login, now + _refreshLifetime);
        KeycloakUser user = Users[login];
        string idToken = Jwt(new
        {
            iss = issuer, sub = user.Email, aud = ClientId, azp = ClientId, typ = "ID", acr = "1", jti = NewToken(),
            iat = now.ToUnixTimeSeconds(), auth_time = now.ToUnixTimeSeconds(), exp = (now + _accessLifetime).ToUnixTimeSeconds(),
            nonce, email = user.Email, name = user.Name, preferred_username = login
        });
        return new
        {
            access_token = access, expires_in = (int)_accessLifetime.TotalSeconds,
            refresh_token = refresh, refresh_expires_in = (int)_refreshLifetime.TotalSeconds,
            id_token = idToken, token_type = "Bearer", scope = "openid offline_access email profile"
        };
    }

    private string Jwt(object payload)
    {
        static string Part(object o) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(
            JsonConvert.SerializeObject(o, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })));
        string content = Part(new { alg = "HS256", typ = "JWT" }) + "." + Part(payload);
        return content + "." + WebEncoders.Base64UrlEncode(HMACSHA256.HashData(_signingKey, Encoding.ASCII.GetBytes(content)));
    }

    private static string NewToken() => WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
}
