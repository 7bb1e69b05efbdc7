/*
 * Builds the client side of a KeyCloak OIDC login with PKCE. A random verifier is hashed into a
 * challenge that goes into the authorization URL, and the caller keeps the verifier for the later
 * token exchange. The class also builds logout and revocation requests and splits an ID token into
 * its decoded parts.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

using Microsoft.AspNetCore.WebUtilities;

using Newtonsoft.Json;

namespace Torvilix.ErpLight.Client.Services.Authentication;

public static class AuthenticationHelper
{
    /// <summary>
    /// 64 random bytes give 88 Base64 characters ending in "==", which are trimmed to 86 base64url
    /// characters, within PKCE's 43 to 128 limit.
    /// </summary>
    public static string GenerateCodeVerifier()
    {
        byte[] randomBytes=RandomNumberGenerator.GetBytes(64);
        return Convert.ToBase64String(randomBytes)
            .TrimEnd('=')
            .Replace('+','-')
            .Replace('/','_');
    }

    /// <summary>
    /// SHA-256 always yields 32 bytes, which become 44 Base64 characters with one "=" and then 43
    /// base64url characters; the server recomputes this value from the verifier.
    /// </summary>
    public static string CreateCodeChallenge(string codeVerifier)
    {
        byte[] codeVerifierBytes=Encoding.UTF8.GetBytes(codeVerifier);
        byte[] hashedCodeVerifierBytes=SHA256.HashData(codeVerifierBytes);
        return Convert.ToBase64String(hashedCodeVerifierBytes)
            .TrimEnd('=')
            .Replace('+','-')
            .Replace('/','_');
    }

    /// <summary>
    /// The base address is joined directly to "auth", so it must end with a slash. The state Uri is
    /// sent as its escaped string form.
    /// </summary>
    public static string BuildAuthenticationRequestUri(
        string keyCloakBaseAddress,
        string clientId,
        string redirectUri,
        Uri state,
        string codeChallenge
    )
    {
        const string path="auth";

        string query =$"client_id={Uri.EscapeDataString(clientId)}&"+
                      $"redirect_uri={Uri.EscapeDataString(redirectUri)}&"+
                      $"response_type=code&"+
                      $"scope=openid offline_access email profile&"+
                      $"state={Uri.EscapeDataString(state.ToString())}&"+
                      $"code_challenge={Uri.EscapeDataString(codeChallenge)}&"+
                      $"code_challenge_method=S256";

        return $"{keyCloakBaseAddress}{path}?{query}";
    }

    public static string BuildLogoutRequestUri(
        string keyCloakBaseAddress,
        string idToken,
        string redirectUri
    )
    {
        // The ID token is sent as a hint so the server can identify which session to end.
        const string path="logout";
        string query =$"id_token_hint={Uri.EscapeDataString(idToken)}&"+
                      $"post_logout_redirect_uri={Uri.EscapeDataString(redirectUri)}";
        return $"{keyCloakBaseAddress}{path}?{query}";
    }

    public static HttpRequestMessage CreateRevokeRequest(
        string clientId,
        string tokenType,
        string token
    )
    {
        var payload=new Dictionary<string,string>
        {
            ["client_id"] =clientId,
            ["token"] =token,
            ["token_type_hint"] =tokenType
        };

        // The RequestUri is relative, so the request must be sent through an HttpClient whose
        // BaseAddress supplies the rest of the address.
        return new HttpRequestMessage
        {
            Method=HttpMethod.Post,
            RequestUri=new Uri("revoke",UriKind.Relative),
            Content=new FormUrlEncodedContent(payload)
        };
    }

    public static IdToken? ParseIdToken(string idToken)
    {
        // Exactly two dots give three parts; anything else, or empty input, returns null. Invalid
        // base64url or JSON throws to the caller.
        if(string.IsNullOrEmpty(idToken)||
            idToken.Count(c => c=='.')!=2) {
            return null;
        }

        string[] tokenParts=idToken.Split('.');

        var header=JsonConvert.DeserializeObject<IdTokenHeader>(
            Encoding.UTF8.GetString(
                Base64UrlTextEncoder.Decode(tokenParts[0])
            )
        );
        var payload=JsonConvert.DeserializeObject<IdTokenPayload>(
            Encoding.UTF8.GetString(
                Base64UrlTextEncoder.Decode(tokenParts[1])
            )
        );
        string signature=tokenParts[2];

        // Parts that deserialize to null become empty records, so Header and Payload are never
        // null.
        return new IdToken
        {
            Header=header??new IdTokenHeader(),
            Payload=payload??new IdTokenPayload(),
            Signature=signature
        };
    }
}
