using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Torvilix.ErpLight.Client.Services.Authentication;

namespace Torvilix.ErpLight.Tests.Jobs;

public class SignInJobTests : ErpLightTestContext
{
    [Fact]
    public async Task Sign_in_through_keycloak_gives_the_user_and_the_api_accepts_the_token()
    {
        await SignIn("ben");

        var user = Services.GetRequiredService<IAuthenticationService>().GetCurrentUser()!;
        Assert.Contains("editor", user.UserInfo.Roles);
        Assert.DoesNotContain("admin", user.UserInfo.Roles);
        Assert.NotEmpty(await Services.GetRequiredService<Client.Services.Api.ApiService>().GetShiftPlans());
    }
}
