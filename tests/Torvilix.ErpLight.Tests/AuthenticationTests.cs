/*
 * Exercises the client's sign-in helpers: PKCE verifier and challenge, the authorization request
 * query, ID token parsing and the private ValidateIdToken check, plus UserInfo validity and its
 * conversion to a ClaimsPrincipal. Tokens are built locally and not signed, so only structure,
 * audience and expiry are tested.
 */
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Torvilix.ErpLight.Client.Services.Authentication;
using Torvilix.ErpLight.Client.Services.Configuration;

namespace Torvilix.ErpLight.Tests;

public class AuthenticationTests
{
    /// <summary>
    /// Base64Url-encodes header and payload and appends a fixed third segment, which ParsesIdToken
    /// expects back unchanged as Signature.
    /// </summary>
    private static string Token(string payload, string header = """{"alg":"RS256","typ":"JWT","kid":"k1"}""") =>
        $"{Base64UrlTextEncoder.Encode(Encoding.UTF8.GetBytes(header))}.{Base64UrlTextEncoder.Encode(Encoding.UTF8.GetBytes(payload))}.c2ln";

    private static UserInfo User(string email = "a@b.ch", string name = "Anna", string[]? roles = null, string[]? tenant = null) =>
        new() { Email = email, Name = name, Roles = roles ?? ["admin", "planer"], Tenant = tenant ?? ["torvilix"] };

    [Fact]
    public void CodeChallengeIsBase64UrlSha256OfVerifier()
    {
        // A fixed verifier and its expected challenge pin the encoding as unpadded Base64Url of
        // the SHA-256 digest.
        Assert.Equal("E9Melhoa2OwvFrEMTJguCHaoeK1t8URWbuGJSstw-cM", AuthenticationHelper.CreateCodeChallenge("dBjftJeZ4CVP-mB92K27uhbUJU1p1r_wW1gFWFOEjXk"));
        var verifier = AuthenticationHelper.GenerateCodeVerifier();
        // Verifiers must be 43 to 128 URL-safe characters, and two calls must differ.
        Assert.Matches("^[A-Za-z0-9_-]{43,128}$", verifier);
        Assert.NotEqual(verifier, AuthenticationHelper.GenerateCodeVerifier());
    }

    [Fact]
    public void AuthenticationRequestSendsChallengeAndState()
    {
        var query = QueryHelpers.ParseQuery(new Uri(AuthenticationHelper.BuildAuthenticationRequestUri("https://kc/", "erp-light", "https://erp/cb", new Uri("https://erp/a?x=1&y=2"), "ab-c_d")).Query);
        // The return URL contains ? and &, so it only comes back whole as state if the helper
        // URL-encodes it.
        Assert.Equal(("ab-c_d", "S256", "https://erp/a?x=1&y=2"), (query["code_challenge"].ToString(), query["code_challenge_method"].ToString(), query["state"].ToString()));
    }

    [Fact]
    public void ParsesIdToken()
    {
        var token = AuthenticationHelper.ParseIdToken(Token("""{"aud":"erp-light","exp":1700000000,"sub":"u1","nonce":"n"}"""));
        Assert.Equal(("erp-light", 1700000000L, "u1", "RS256", "c2ln"), (token!.Payload.Audience, token.Payload.Expires, token.Payload.Subject, token.Header.Algorithm, token.Signature));
    }

    [Theory]
    [InlineData("")]
    [InlineData("a.b")]
    [InlineData("a.b.c.d")]
    public void TokenWithoutThreePartsIsNoToken(string token) => Assert.Null(AuthenticationHelper.ParseIdToken(token));

    [Theory]
    [InlineData("erp-light", 60, true)]
    [InlineData("fremd", 60, false)]
    [InlineData("erp-light", -60, false)]
    [InlineData(null, 60, false)]
    public void IdTokenMustBeForUsAndUnexpired(string? audience, int secondsLeft, bool valid)
    {
        // ValidateIdToken compares the audience with the client id from this static setting, so it
        // is set before each case.
        typeof(SettingsProvider).GetProperty(nameof(SettingsProvider.KeyCloakSettings))!.SetValue(null, new KeyCloakSettings { ClientId = "erp-light", BaseAddress = "https://kc/" });
        var validate = typeof(LocalStorageAuthenticationStateProvider).GetMethod("ValidateIdToken", BindingFlags.NonPublic | BindingFlags.Static)!;
        // The null row sends an empty string rather than a token without aud; expiry is now plus
        // or minus 60 seconds.
        var token = audience is null ? "" : Token($$"""{"aud":"{{audience}}","exp":{{DateTimeOffset.UtcNow.ToUnixTimeSeconds() + secondsLeft}}}""");
        Assert.Equal(valid, validate.Invoke(null, [token]));
    }

    [Fact]
    public void UserNeedsEveryField()
    {
        Assert.True(User().IsValid());
        Assert.All([User(email: ""), User(name: ""), User(roles: []), User(tenant: [])], user => Assert.False(user.IsValid()));
    }

    [Fact]
    public void ClaimsPrincipalCarriesNameRolesAndTenant()
    {
        var principal = User().ToClaimsPrincipal();
        Assert.True(principal.Identity!.IsAuthenticated);
        Assert.Equal("Anna", principal.Identity.Name);
        // Roles become role claims, while the tenant becomes a separate tenant claim and not a
        // role.
        Assert.True(principal.IsInRole("admin") && principal.IsInRole("planer") && !principal.IsInRole("torvilix"));
        Assert.Equal("torvilix", principal.FindFirst("tenant")?.Value);
    }
}
