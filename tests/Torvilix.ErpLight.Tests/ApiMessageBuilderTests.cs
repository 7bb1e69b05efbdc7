/*
 * Checks that ApiMessageBuilder.Build throws ApiMessageException naming whichever one of message,
 * source, severity and code was left unset, and that a builder with all four set builds an
 * ApiMessage equal to one made by the constructor.
 */
using Torvilix.Connectivity.Common.Api;

namespace Torvilix.ErpLight.Tests;

public class ApiMessageBuilderTests
{
    [Theory]
    [InlineData("message", "Message cannot be empty")]
    [InlineData("source", "Source cannot be empty")]
    [InlineData("severity", "Severity cannot be empty")]
    [InlineData("code", "Code cannot be empty")]
    public void MissingFieldThrows(string missing, string error)
    {
        var builder = ApiMessageBuilder.New();
        // Every field but the named one is set, so the exception can only come from that one gap.
        if (missing != "message") builder.SetMessage("kaputt");
        if (missing != "source") builder.SetSource(ApiMessageServiceName.ErpLightService);
        if (missing != "severity") builder.AsWarning();
        if (missing != "code") builder.SetCode(7);
        Assert.Equal(error, Assert.Throws<ApiMessageException>(builder.Build).Message);
    }

    [Fact]
    public void CompleteBuild() =>
        Assert.Equal(new ApiMessage("kaputt", ApiMessageServiceName.ErpLightService, ApiMessageSeverity.Warning, 7),
            ApiMessageBuilder.New().SetMessage("kaputt").SetSource(ApiMessageServiceName.ErpLightService).AsWarning().SetCode(7).Build());
}
