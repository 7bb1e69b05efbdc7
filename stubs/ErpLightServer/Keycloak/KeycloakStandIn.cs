// Stand-in for Keycloak: the OIDC endpoints the client's sign-in uses (auth with PKCE, token, userinfo, revoke, logout).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;

namespace ErpLightServer.Keycloak;

public static class KeycloakStandIn
{
    public static string Origin(this HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

    public static WebApplication MapKeycloakStandIn(this WebApplication app)
    {
        RouteGroupBuilder keycloak = app.MapGroup("/keycloak");

        keycloak.MapGet("auth", (HttpRequest r, KeycloakTokens tokens) =>
        {
            IQueryCollection q = r.Query;
            string redirectUri = q["redirect_uri"].ToString(), challenge = q["code_challenge"].ToString();
            // Keycloak checks redirect_uri against the client's registered URIs, and PKCE is
            // optional there by default; here any same-origin redirect passes and S256 PKCE is
            // required.
            if (q["client_id"] != tokens.ClientId || q["response_type"] != "code" || q["code_challenge_method"] != "S256" ||
                challenge.Length == 0 || !SameOrigin(r, redirectUri))
                return Results.BadRequest("invalid_request");

            // Keycloak asks for credentials; here a configured login name in the query signs in
            // with no password, and any other value shows a page listing the users.
            string login = q["login"].ToString();
            if (!tokens.Users.ContainsKey(login))
                return Results.Content(LoginPage(r, tokens), "text/html; charset=utf-8");

            string code = tokens.CreateCode(login, redirectUri, challenge, q["nonce"]);
            return Results.Redirect(QueryHelpers.AddQueryString(redirectUri,
                new Dictionary<string, string?> { ["state"] = q["state"], ["code"] = code }));
        });

        keycloak.MapPost("token", async (HttpRequest r, KeycloakTokens tokens) =>
        {
            IFormCollection f = r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
            if (f["client_id"] != tokens.ClientId)
                return Results.Json(new { error = "invalid_client" }, statusCode: 401);

            AuthorizationCode? code = f["grant_type"] == "authorization_code" ? tokens.TakeCode(f["code"].ToString()) : null;
            string? login = f["grant_type"].ToString() switch
            {
                "authorization_code" when code is not null && code.RedirectUri == f["redirect_uri"] &&
                                          code.Challenge == Challenge(f["code_verifier"].ToString()) => code.Login,
                "refresh_token" => tokens.TakeRefreshToken(f["refresh_token"].ToString()),
                _ => null
            };
            return login is null
                ? Results.BadRequest(new { error = "invalid_grant" })
                : Results.Json(tokens.Issue(login, r.Origin() + "/keycloak", code?.Nonce));
        });

        keycloak.MapGet("userinfo", (HttpRequest r, KeycloakTokens tokens) =>
            tokens.UserOf(r) is { } u
                ? Results.Json(new { sub = u.Email, email = u.Email, name = u.Name, roles = u.Roles, tenant = u.Tenant })
                : Results.Unauthorized());

        keycloak.MapPost("revoke", async (HttpRequest r, KeycloakTokens tokens) =>
        {
            if (r.HasFormContentType)
                tokens.Revoke((await r.ReadFormAsync())["token"].ToString());
            return Results.Ok();
        });

        // Unlike Keycloak, this ends no session; issued tokens stay valid until they expire or are
        // revoked.
        keycloak.MapGet("logout", (HttpRequest r) =>
        {
            string redirectUri = r.Query["post_logout_redirect_uri"].ToString();
            return SameOrigin(r, redirectUri)
                ? Results.Redirect(redirectUri)
                : Results.Content("<!DOCTYPE html><html lang=\"de\"><body><p>Sie sind abgemeldet.</p></body></html>", "text/html; charset=utf-8");
        });

        return app;
    }

    private static string Challenge(string verifier) => WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));

    private static bool SameOrigin(HttpRequest r, string uri) =>
        Uri.TryCreate(uri, UriKind.Absolute, out Uri? u) &&
        Uri.Compare(u, new Uri(r.Origin()), UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;

    private static string LoginPage(HttpRequest r, KeycloakTokens tokens)
    {
        var page = new StringBuilder("<!DOCTYPE html><html lang=\"de\"><head><meta charset=\"utf-8\"><title>Anmelden</title></head>" +
                                     "<body><h1>Anmelden</h1><p>Benutzer wählen (Keycloak-Stand-in):</p><ul>");
        foreach ((string login, KeycloakUser user) in tokens.Users)
            page.Append($"<li><a href=\"{WebUtility.HtmlEncode("auth" + r.QueryString.Add("login", login))}\">{WebUtility.HtmlEncode(user.Name)}</a>" +
                        $" ({WebUtility.HtmlEncode(string.Join(", ", user.Roles))}; Mandant {WebUtility.HtmlEncode(string.Join(", ", user.Tenant))})</li>");
        return page.Append("</ul></body></html>").ToString();
    }
}
