using System.Net;
using System.Security.Cryptography;
using System.Text;
using Bunit;
using ErpLightServer.Keycloak;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Newtonsoft.Json.Linq;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Client.Services.Authentication;
using Torvilix.ErpLight.Client.Services.Configuration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torvilix.ErpLight.Tests.Jobs;

/// <summary>
/// A bUnit context whose services are the client's own (AddErpLightClient, as Program.cs calls it), talking to the
/// server stand-in that runs in this process on a loopback port with its seed data.
/// </summary>
public abstract class ErpLightTestContext : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// The type argument only picks the server assembly whose entry point the factory starts.
    /// </summary>
    private readonly WebApplicationFactory<KeycloakTokens> _server = new();
    private readonly BrowserStorage _browserStorage = new();

    protected string BaseUrl { get; private set; } = string.Empty;

    protected IServiceProvider ServerServices => _server.Services;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port. The client's HttpClient and WebSocket need a
        // real socket rather than the in-memory test server.
        _server.UseKestrel(0);
        _server.StartServer();
        // The port is known only after start. The trailing "/" makes relative paths resolve below
        // the address.
        BaseUrl = _server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/";
        // The client settings come from the running server and must be loaded before the client
        // services use them.
        await SettingsProvider.Initialize(new Uri(BaseUrl));

        // Loose mode answers JS calls no test set up with default instead of failing. The storage
        // runtime registered next is the one resolved, because the last registration wins.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton<NavigationManager>(new BrowserNavigation(BaseUrl));
        Services.AddSingleton<IJSRuntime>(_browserStorage);
        Services.AddErpLightClient();
        Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
    }

    Task IAsyncLifetime.DisposeAsync() => _server.DisposeAsync().AsTask();

    /// <summary>Signs in through the Keycloak stand-in as the user clicks it: Login, the user's choice, the callback.</summary>
    protected async Task SignIn(string login = "anna")
    {
        Render<Client.Components.Authentication.Login>()
            .WaitForAssertion(() => Assert.Contains("keycloak/auth", Services.GetRequiredService<NavigationManager>().Uri));
        string authUrl = Services.GetRequiredService<NavigationManager>().Uri;
        // Redirects are not followed, so the Location header carrying the code can be handed to
        // the client's navigation.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        HttpResponseMessage chosen = await http.GetAsync(authUrl + "&login=" + login);
        Assert.Equal(HttpStatusCode.Redirect, chosen.StatusCode);
        Services.GetRequiredService<NavigationManager>().NavigateTo(chosen.Headers.Location!.ToString());
        Render<Client.Components.Authentication.LoginCallback>()
            .WaitForAssertion(() => Assert.NotNull(Services.GetRequiredService<IAuthenticationService>().GetCurrentUser()), TimeSpan.FromSeconds(10));
    }

    /// <summary>An API client with a token of the given user, to check what the server holds.</summary>
    protected async Task<HttpClient> ServerApi(string login = "anna")
    {
        // Any verifier of 43 to 128 characters works (this one has 49), as long as the token
        // request sends the same one.
        string verifier = "verifier-verifier-verifier-verifier-verifier-0123";
        // S256: the base64url SHA-256 of the verifier's ASCII bytes.
        string challenge = WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        // Must be identical in the authorize and token requests.
        string redirect = BaseUrl + "authentication/login-callback";
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(BaseUrl) };
        var chosen = await http.GetAsync($"keycloak/auth?client_id=erp-light&redirect_uri={Uri.EscapeDataString(redirect)}&response_type=code&state=x&code_challenge={challenge}&code_challenge_method=S256&login={login}");
        string code = QueryHelpers.ParseQuery(chosen.Headers.Location!.Query)["code"]!;
        var token = await http.PostAsync("keycloak/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["code"] = code, ["client_id"] = "erp-light",
            ["redirect_uri"] = redirect, ["code_verifier"] = verifier
        }));
        // The trailing "/" lets paths such as "assemblies/1000" resolve below api/.
        var api = new HttpClient { BaseAddress = new Uri(BaseUrl + "api/") };
        api.DefaultRequestHeaders.Authorization = new("Bearer", JObject.Parse(await token.Content.ReadAsStringAsync())["access_token"]!.ToString());
        return api;
    }

    /// <summary>The API's answers on a busy machine take longer than bUnit's default second.</summary>
    static ErpLightTestContext() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    /// <summary>MudBlazor's services (e.g. its KeyInterceptorService) can only be disposed asynchronously.</summary>
    protected override void Dispose(bool disposing)
    {
        // Blocks until the asynchronous disposal has finished.
        if (disposing)
            DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>The browser's address bar on the server's origin, as the served client has it.</summary>
    private sealed class BrowserNavigation : NavigationManager
    {
        public BrowserNavigation(string baseUrl) => Initialize(baseUrl, baseUrl);

        /// <summary>
        /// Only Uri changes here, and no LocationChanged event is raised. SignIn reads Uri
        /// directly.
        /// </summary>
        protected override void NavigateToCore(string uri, NavigationOptions options) => Uri = ToAbsoluteUri(uri).ToString();
    }

    /// <summary>The browser's localStorage, as Blazored.LocalStorage calls it; every other JS call is answered with default.</summary>
    private sealed class BrowserStorage : IJSRuntime
    {
        private readonly Dictionary<string, string> _items = new();

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
            InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            // Locked because calls may arrive from more than one thread.
            lock (_items)
            {
                object? result = identifier switch
                {
                    "localStorage.getItem" => _items.GetValueOrDefault((string)args![0]!),
                    "localStorage.setItem" => _items[(string)args![0]!] = (string)args[1]!,
                    "localStorage.removeItem" => _items.Remove((string)args![0]!),
                    "localStorage.hasOwnProperty" => _items.ContainsKey((string)args![0]!),
                    _ => null
                };
                // A result of another type becomes default instead of a cast exception.
                return ValueTask.FromResult(result is TValue value ? value : default!);
            }
        }
    }
}
