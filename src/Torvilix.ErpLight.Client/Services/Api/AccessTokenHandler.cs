using System.Net.Http.Headers;
using Blazored.LocalStorage;

namespace Torvilix.ErpLight.Client.Services.Api;

public sealed class AccessTokenHandler(ILocalStorageService localStorageService) : DelegatingHandler(new HttpClientHandler())
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Read on every request, so a token stored after login applies to the next call. With
        // nothing stored, the request goes out without an Authorization header.
        string? accessToken = await localStorageService.GetItemAsStringAsync("access_token", cancellationToken);

        if (!string.IsNullOrEmpty(accessToken))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        return await base.SendAsync(request, cancellationToken);
    }
}
