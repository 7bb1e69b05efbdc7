/*
 * Keeps the signed-in user for a Blazor client by running an authorization-code login with a code
 * verifier and challenge against an identity server whose address comes from SettingsProvider, and
 * serves that user as authentication state. StartLogIn first tries the token saved in local
 * storage against userinfo, then tries a refresh, and otherwise saves verifier, challenge and
 * state and leaves for the server's login page. FinishLogIn runs on the return, exchanges the code
 * for tokens, checks the ID token and stores the result. SetUser is the only code that assigns
 * _user and _state; it raises both change notices and schedules a refresh 30 seconds before
 * expiry, and that refresh goes back through SetUser. StartLogOut clears storage, revokes tokens
 * and redirects, and FinishLogOut clears the user.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Claims;
using Torvilix.Connectivity.Common.Reactive;
using Torvilix.ErpLight.Client.Services.Configuration;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Torvilix.ErpLight.Client.Services.Authentication;

/// <summary>
/// Acts as both the framework's authentication-state source and the login service; user and state
/// live in memory, while the token copy in local storage lets StartLogIn resume a session after a
/// reload.
/// </summary>
internal sealed class LocalStorageAuthenticationStateProvider(ILocalStorageService localStorageService, NavigationManager navigationManager, ILogger<LocalStorageAuthenticationStateProvider> logger) : AuthenticationStateProvider, IAuthenticationService
{
    /// <summary>
    /// Guards _user, _state and _refresh in SetUser and the read in GetCurrentUser; SetUser raises
    /// its notifications only after releasing it.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Emits each user passed to SetUser, and after FinishLogOut the emitted value is null despite
    /// the non-null element type.
    /// </summary>
    private readonly Subject<AuthenticatedUser> _userChanged = new();

    private AuthenticatedUser? _user;
    /// <summary>
    /// Starts as a principal whose identity has no authentication type, so it reads as signed out
    /// until SetUser runs.
    /// </summary>
    private AuthenticationState _state = new(new ClaimsPrincipal(new ClaimsIdentity()));

    /// <summary>
    /// The pending refresh timer; SetUser disposes it before replacing it, so at most one refresh
    /// is scheduled.
    /// </summary>
    private IDisposable? _refresh;

    public IObservable<AuthenticatedUser> UserChanged => _userChanged;

    public AuthenticatedUser? GetCurrentUser()
    {
        lock (_lock)
        {
            return _user;
        }
    }

    /// <summary>
    /// Returns early without settings. A stored token is checked by calling userinfo; a valid
    /// answer sets the user, a 401 leads to one refresh attempt, and an exception or any other
    /// outcome falls through to a new login redirect.
    /// </summary>
    public async Task StartLogIn()
    {
        KeyCloakSettings? keyCloakSettings = SettingsProvider.KeyCloakSettings;

        if (keyCloakSettings == null)
        {
            logger.LogError("Failed to load key cloak settings");
            return;
        }

        TokenResponse? token = await localStorageService.GetItemAsync<TokenResponse>("token");

        // A missing 'token' entry or one without an access token skips straight to the redirect
        // logic.
        if (token is {AccessToken: not null})
        {
            try
            {
                HttpResponseMessage response = await new HttpClient
                {
                    BaseAddress = new Uri(keyCloakSettings.BaseAddress),
                    DefaultRequestHeaders =
                    {
                        Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken)
                    }
                }.GetAsync("userinfo");

                UserInfo? userInfo = JsonConvert.DeserializeObject<UserInfo>(await response.Content.ReadAsStringAsync());

                // The answer must parse and carry an email, a name, at least one role and one
                // tenant (IsValid), so a 200 with incomplete data still ends in a new login.
                if (response.IsSuccessStatusCode && userInfo is {} && userInfo.IsValid())
                {
                    SetUser(new AuthenticatedUser(userInfo, token));
                    return;
                }

                // Only a 401 triggers a refresh; a failed refresh falls through to the redirect
                // below.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (await TryRefreshToken())
                        return;
                }
            }
            catch (Exception)
            {
                // token is expired or invalid, proceed to new authentication
            }
        }

        Uri uri = navigationManager.ToAbsoluteUri(navigationManager.Uri);

        // A state query parameter marks a return from the server, so no new redirect is started;
        // FinishLogIn is the code that reads that parameter.
        if (QueryHelpers.ParseQuery(uri.Query).ContainsKey("state"))
        {
            return;
        }

        string codeVerifier = AuthenticationHelper.GenerateCodeVerifier();
        string codeChallenge = AuthenticationHelper.CreateCodeChallenge(codeVerifier);

        string redirect = $"{navigationManager.BaseUri}authentication/login-callback";

        // The redirect reloads the page, so the verifier must live in local storage for
        // FinishLogIn to send back. The current absolute URL is saved as state; it is compared on
        // return and is also the page navigated back to.
        await localStorageService.SetItemAsStringAsync("verifier", codeVerifier);
        await localStorageService.SetItemAsStringAsync("challenge", codeChallenge);
        await localStorageService.SetItemAsStringAsync("state", uri.ToString());

        string loginUrl = AuthenticationHelper.BuildAuthenticationRequestUri(
            keyCloakSettings.BaseAddress,
            keyCloakSettings.ClientId,
            redirect,
            uri,
            codeChallenge);

        // forceLoad leaves the Blazor app entirely; it starts again when the server sends the
        // browser back.
        navigationManager.NavigateTo(loginUrl, forceLoad: true, replace: false);
    }

    /// <summary>
    /// Silently does nothing unless the query has both state and code; it logs and returns with the
    /// user unchanged when the verifier is missing, the state differs from the stored one or the
    /// token answer has no access token.
    /// </summary>
    public async Task FinishLogIn()
    {
        Uri uri = navigationManager.ToAbsoluteUri(navigationManager.Uri);
        KeyCloakSettings? keyCloakSettings = SettingsProvider.KeyCloakSettings;

        if (keyCloakSettings == null)
        {
            logger.LogError("failed to load key cloak settings");
            return;
        }

        var client = new HttpClient
        {
            BaseAddress = new Uri(keyCloakSettings.BaseAddress)
        };

        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("state", out var state) &&
            QueryHelpers.ParseQuery(uri.Query).TryGetValue("code", out var code))
        {
            string? codeVerifier = await localStorageService.GetItemAsStringAsync("verifier");

            if (string.IsNullOrEmpty(codeVerifier))
            {
                logger.LogError("failed to load code verifier from local storage");
                return;
            }

            if (state.ToString() != await localStorageService.GetItemAsStringAsync("state"))
            {
                logger.LogError("login state was not issued by this client");
                return;
            }

            // redirect_uri is built the same way as in StartLogIn so both requests carry the same
            // value, and the verifier lets the server match it to the earlier challenge.
            var tokenRequestParams = new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code.ToString(),
                ["redirect_uri"] = $"{navigationManager.BaseUri}authentication/login-callback",
                ["client_id"] = keyCloakSettings.ClientId,
                ["code_verifier"] = codeVerifier
            };

            var tokenRequest = new FormUrlEncodedContent(tokenRequestParams);

            HttpResponseMessage httpResponse = await client.PostAsync("token", tokenRequest);
            string content = await httpResponse.Content.ReadAsStringAsync();
            TokenResponse? tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(content);

            if (tokenResponse is not {AccessToken: not null})
            {
                logger.LogError("failed to parse token response");
                return;
            }

            // Relative lifetimes become absolute times at receipt: expires_in 300 received at
            // 12:00:00 UTC gives TokenExpire 12:05:00, and SetUser's refresh timer then fires at
            // 12:04:30.
            tokenResponse = tokenResponse with
            {
                Received = DateTimeOffset.UtcNow,
                TokenExpire = DateTimeOffset.UtcNow + TimeSpan.FromSeconds(tokenResponse.ExpiresIn),
                RefreshExpire = DateTimeOffset.UtcNow + TimeSpan.FromSeconds(tokenResponse.RefreshExpiresIn)
            };

            // A missing, unparsable, wrong-audience or expired ID token aborts the login and
            // clears stored values through StartLogOut.
            if (!ValidateIdToken(tokenResponse.IdToken))
            {
                logger.LogError("invalid id token");
                await StartLogOut();
                return;
            }

            // The token is stored whole under 'token', which StartLogIn and TryRefreshToken read,
            // and also as separate access token, stored-at and expiry entries in Unix
            // milliseconds.
            await localStorageService.SetItemAsStringAsync("access_token", tokenResponse.AccessToken);
            await localStorageService.SetItemAsync("access_token_stored_at", tokenResponse.Received.Value.ToUnixTimeMilliseconds());
            await localStorageService.SetItemAsync("expires_at", tokenResponse.TokenExpire.Value.ToUnixTimeMilliseconds());
            await localStorageService.SetItemAsync("token", tokenResponse);

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenResponse.AccessToken);

            // This userinfo answer is used without a status or IsValid check; if it parses to
            // null, SetUser publishes an unauthenticated principal but still keeps the token and
            // its refresh timer.
            UserInfo? userInfo = JsonConvert.DeserializeObject<UserInfo>(await (await client.GetAsync("userinfo")).Content.ReadAsStringAsync());

            SetUser(new AuthenticatedUser(userInfo, tokenResponse));

            // Goes back to the page saved as state without a reload, so the in-memory user set
            // above is kept.
            navigationManager.NavigateTo(state.ToString(), forceLoad: false, replace: false);
        }
    }

    /// <summary>
    /// Removes the stored login keys first, so they are gone even when settings are missing or no
    /// user is set, in which case it returns without revoking or redirecting.
    /// </summary>
    public async Task StartLogOut()
    {
        await localStorageService.RemoveItemAsync("token");
        await localStorageService.RemoveItemAsync("userinfo");
        await localStorageService.RemoveItemAsync("verifier");
        await localStorageService.RemoveItemAsync("challenge");
        await localStorageService.RemoveItemAsync("state");
        await localStorageService.RemoveItemAsync("access_token");
        await localStorageService.RemoveItemAsync("access_token_stored_at");
        await localStorageService.RemoveItemAsync("expires_at");

        KeyCloakSettings? keyCloakSettings = SettingsProvider.KeyCloakSettings;

        if (keyCloakSettings == null)
        {
            return;
        }

        var client = new HttpClient
        {
            BaseAddress = new Uri(keyCloakSettings.BaseAddress)
        };

        // Without an in-memory user there are no tokens to revoke and no ID token to pass; _user
        // itself is not reset here but in FinishLogOut.
        if (_user == null)
        {
            return;
        }

        string? refreshToken = _user.Token.RefreshToken;
        string? accessToken = _user.Token.AccessToken;

        // The two revocations are sent one after the other and their status codes are not checked,
        // so a rejected revoke does not stop the logout.
        if (!string.IsNullOrEmpty(accessToken))
        {
            //revoke the access token
            await client.SendAsync(AuthenticationHelper.CreateRevokeRequest(keyCloakSettings.ClientId, "access_token", accessToken));
        }

        if (!string.IsNullOrEmpty(refreshToken))
        {
            //revoke the refresh token
            await client.SendAsync(AuthenticationHelper.CreateRevokeRequest(keyCloakSettings.ClientId, "refresh_token", refreshToken));
        }

        string redirectUrl = $"{navigationManager.BaseUri}authentication/logout-callback";
        // The ID token, or an empty string when it is absent, goes into the logout URL together
        // with the logout callback address.
        string logoutUrl = AuthenticationHelper.BuildLogoutRequestUri(keyCloakSettings.BaseAddress, _user.Token.IdToken ?? string.Empty, redirectUrl);

        navigationManager.NavigateTo(logoutUrl, forceLoad: true, replace: false);
    }

    /// <summary>
    /// SetUser(null) disposes any refresh timer and publishes the unauthenticated state before
    /// returning to the app root.
    /// </summary>
    public void FinishLogOut()
    {
        SetUser(null);
        navigationManager.NavigateTo("/", forceLoad: false, replace: false);
    }

    /// <summary>
    /// No I/O here; the result is whatever the last SetUser call stored.
    /// </summary>
    public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(_state);

    /// <summary>
    /// Swaps user, principal and refresh timer together under the lock, then raises the framework
    /// notice and the observable after releasing it.
    /// </summary>
    private void SetUser(AuthenticatedUser? user)
    {
        lock (_lock)
        {
            logger.LogInformation("Set user to: {userName}", user?.UserInfo?.Name ?? "null");

            // A null user and a user with null UserInfo both give an unauthenticated principal.
            ClaimsPrincipal claimsPrincipal = user?.UserInfo?.ToClaimsPrincipal() ?? new ClaimsPrincipal(new ClaimsIdentity());

            _user = user;
            _state = new AuthenticationState(claimsPrincipal);

            _refresh?.Dispose();

            // The timer takes an absolute time 30 seconds before the access token expires and
            // fires at once if that moment has passed; FirstAsync limits it to one run, and a
            // successful refresh calls SetUser again, which schedules the next one.
            if (user?.Token.TokenExpire is not null)
            {
                _refresh = Observable.Timer(user.Token.TokenExpire.Value - TimeSpan.FromSeconds(30)) //30 secs before login expires
                    .DoAsync(async _ => { await TryRefreshToken(); })
                    .FirstAsync()
                    .Subscribe();
            }
        }

        NotifyAuthenticationStateChanged(Task.FromResult(_state));
        _userChanged.OnNext(_user!);
    }

    /// <summary>
    /// Reads the refresh token from the stored 'token' entry, not from _user, posts a refresh_token
    /// grant and on success stores and publishes the new token as FinishLogIn does. Returns false
    /// on missing settings, a missing refresh token, a non-success status, an answer without an
    /// access token or a bad ID token; network exceptions are not caught here.
    /// </summary>
    private async Task<bool> TryRefreshToken()
    {
        KeyCloakSettings? keyCloakSettings = SettingsProvider.KeyCloakSettings;

        if (keyCloakSettings is null)
        {
            logger.LogError("failed to load keycloak settings during token refresh");
            return false;
        }
        
        TokenResponse? tokenResponse = await localStorageService.GetItemAsync<TokenResponse>("token");

        if (string.IsNullOrEmpty(tokenResponse?.RefreshToken))
        {
            logger.LogError("failed to load refresh token");
            return false;
        }

        Dictionary<string, string> tokenRefreshParams = new()
        {
            ["grant_type"] = "refresh_token",
            ["client_id"] = keyCloakSettings.ClientId,
            ["refresh_token"] = tokenResponse.RefreshToken
        };

        FormUrlEncodedContent tokenRefreshRequest = new(tokenRefreshParams);

        HttpClient client = new()
        {
            BaseAddress = new Uri(keyCloakSettings.BaseAddress)
        };

        HttpResponseMessage response = await client.PostAsync("token", tokenRefreshRequest);

        if (!response.IsSuccessStatusCode)
        {
            logger.LogError("failed to refresh token: {statusCode}: {error}", response.StatusCode, response.ReasonPhrase);
            return false;
        }

        string content = await response.Content.ReadAsStringAsync();

        TokenResponse? newTokenResponse = JsonConvert.DeserializeObject<TokenResponse>(content);

        if (newTokenResponse is not {AccessToken: not null})
        {
            logger.LogError("failed to parse token response");
            return false;
        }

        // Same stamping as in FinishLogIn; refresh_expires_in 1800 gives a RefreshExpire 30
        // minutes after receipt, though only TokenExpire drives the timer.
        newTokenResponse = newTokenResponse with
        {
            Received = DateTimeOffset.UtcNow,
            TokenExpire = DateTimeOffset.UtcNow + TimeSpan.FromSeconds(newTokenResponse.ExpiresIn),
            RefreshExpire = DateTimeOffset.UtcNow + TimeSpan.FromSeconds(newTokenResponse.RefreshExpiresIn)
        };

        // A bad ID token in the refresh answer ends the session through StartLogOut, which, with a
        // user still set, revokes the tokens and redirects away.
        if (!ValidateIdToken(newTokenResponse.IdToken))
        {
            logger.LogError("invalid id token");
            await StartLogOut();
            return false;
        }

        await localStorageService.SetItemAsStringAsync("access_token", newTokenResponse.AccessToken);
        await localStorageService.SetItemAsync("access_token_stored_at", newTokenResponse.Received.Value.ToUnixTimeMilliseconds());
        await localStorageService.SetItemAsync("expires_at", newTokenResponse.TokenExpire.Value.ToUnixTimeMilliseconds());
        await localStorageService.SetItemAsync("token", newTokenResponse);

        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", newTokenResponse.AccessToken);

        UserInfo? userInfo = JsonConvert.DeserializeObject<UserInfo>(await (await client.GetAsync("userinfo")).Content.ReadAsStringAsync());

        SetUser(new AuthenticatedUser(userInfo, newTokenResponse));

        logger.LogInformation("token refreshed successfully");
        return true;
    }

    /// <summary>
    /// Accepts only a non-empty token that AuthenticationHelper can parse, whose audience equals
    /// the client id and whose expiry is still in the future.
    /// </summary>
    private static bool ValidateIdToken(string? idTokenString)
    {
        if (string.IsNullOrEmpty(idTokenString))
        {
            return false;
        }

        IdToken? idToken = AuthenticationHelper.ParseIdToken(idTokenString);

        if (idToken is null)
        {
            return false;
        }

        KeyCloakSettings? keyCloakSettings = SettingsProvider.KeyCloakSettings;

        if (keyCloakSettings is null)
        {
            return false;
        }

        // The expiry is in Unix seconds and is compared with the current time without any
        // allowance for clock skew, so a token expiring at this very second is rejected.
        DateTimeOffset expirationTime = DateTimeOffset.FromUnixTimeSeconds(idToken.Payload.Expires);
        return idToken.Payload.Audience == keyCloakSettings.ClientId && expirationTime > DateTimeOffset.UtcNow;
    }
}

/// <summary>
/// Mirrors the server's token JSON by its snake_case names; Received, TokenExpire and RefreshExpire
/// are filled in by this client after receipt.
/// </summary>
public record TokenResponse
{
    [JsonProperty("access_token")]
    public string? AccessToken { get; init; }

    /// <summary>
    /// Lifetime in seconds; if it is absent it stays 0, and TokenExpire then equals the receipt
    /// time, so the refresh timer fires at once.
    /// </summary>
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; init; }

    [JsonProperty("refresh_expires_in")]
    public int RefreshExpiresIn { get; init; }

    [JsonProperty("refresh_token")]
    public string? RefreshToken { get; init; }

    [JsonProperty("token_type")]
    public string? TokenType { get; init; }

    [JsonProperty("id_token")]
    public string? IdToken { get; init; }

    [JsonProperty("not-before-policy")]
    public int NotBeforePolicy { get; init; }

    [JsonProperty("session_state")]
    public string? SessionState { get; init; }

    [JsonProperty("scope")]
    public string? Scope { get; init; }

    public DateTimeOffset? Received { get; init; }

    public DateTimeOffset? TokenExpire { get; init; }

    public DateTimeOffset? RefreshExpire { get; init; }
}

/// <summary>
/// Holds the userinfo fields and turns them into claims; fields missing from the JSON keep the
/// empty defaults, which IsValid rejects.
/// </summary>
public sealed class UserInfo
{
    private const string EmailType = "email";
    private const string NameType = "name";
    private const string RoleType = "roles";
    private const string TenantType = "tenant";

    public required string Email { get; init; } = string.Empty;
    public required string Name { get; init; } = string.Empty;
    public required string[] Roles { get; init; } = [];
    public required string[] Tenant { get; init; } = [];

    public ClaimsPrincipal ToClaimsPrincipal()
    {
        var claims = new List<Claim>
        {
            new (EmailType, Email),
            new (NameType, Name)
        };

        // Each role and tenant becomes its own claim; for example roles admin and sales give two
        // 'roles' claims.
        claims.AddRange(Roles.Select(role => new Claim(RoleType, role)));
        claims.AddRange(Tenant.Select(tenant => new Claim(TenantType, tenant)));

        // Setting name and roles as the name and role claim types makes Identity.Name return Name
        // and IsInRole match the Roles entries, and the authentication type marks the identity as
        // authenticated, unlike the default in _state.
        return new ClaimsPrincipal(new ClaimsIdentity(claims, nameof(UserInfo), NameType, RoleType));
    }

    public bool IsValid()
    {
        // True only when the email and name are non-empty and there is at least one role and at
        // least one tenant.
        return !(string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Name) || Roles.Length == 0 || Tenant.Length == 0);
    }
}
