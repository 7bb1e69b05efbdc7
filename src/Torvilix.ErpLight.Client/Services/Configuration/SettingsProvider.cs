/*
 * Fetches the client configuration once from the host's internal/configuration endpoint and copies
 * it into static properties that other services read, such as the web socket connection.
 * Initialize must finish before any property is read, because each property stays null until then.
 */
using System.Net.Http.Json;
using Torvilix.ErpLight.Client.Services.Authentication;

namespace Torvilix.ErpLight.Client.Services.Configuration;

public static class SettingsProvider
{
    public static KeyCloakSettings KeyCloakSettings { get; private set; }
    public static string PortalLink { get; private set; }
    public static string ApiUrl { get; private set; }
    public static string WebSocketUrl { get; private set; }
    public static string OptimizerUrl { get; private set; }

    public static async Task Initialize(Uri baseAddress)
    {
        using HttpClient temporaryClient = new HttpClient { BaseAddress = baseAddress };
        // A JSON body of null gives a null result here, and the properties then keep their
        // previous values.
        ClientConfiguration? clientConfiguration = await temporaryClient.GetFromJsonAsync<ClientConfiguration>("internal/configuration");
        if (clientConfiguration == null)
        {
            await Console.Error.WriteLineAsync("failed to load configuration");
            return;
        }

        KeyCloakSettings = clientConfiguration.KeyCloakSettings;
        PortalLink = clientConfiguration.PortalUrl;
        ApiUrl = clientConfiguration.ApiUrl;
        WebSocketUrl = clientConfiguration.WebSocketUrl;
        OptimizerUrl = clientConfiguration.OptimizerUrl;
    }
}
