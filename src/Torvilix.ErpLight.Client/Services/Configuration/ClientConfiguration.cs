/*
 * Holds the endpoint URLs and KeyCloak settings that the client fetches at startup.
 */
using Torvilix.ErpLight.Client.Services.Authentication;

namespace Torvilix.ErpLight.Client.Services.Configuration;

public record ClientConfiguration(string OptimizerUrl, string PortalUrl, string ApiUrl, string WebSocketUrl, KeyCloakSettings KeyCloakSettings);
