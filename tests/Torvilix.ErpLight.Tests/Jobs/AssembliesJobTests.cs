/*
 * Walks the Home page through archiving, re-importing and deleting imports, each checked against
 * the server API, then posts imports straight to the server and expects them to appear on the page
 * without user action. Finally it aborts every server-side socket, expects a new one after
 * StartLogIn, and checks that later imports still arrive.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using AngleSharp.Dom;
using Bunit;
using ErpLightServer.Api;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Torvilix.ErpLight.Client.Pages.Assembly;
using Torvilix.ErpLight.Client.Services.Authentication;
using Torvilix.ErpLight.Client.Services.WebSockets;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Tests.Jobs;

public class AssembliesJobTests : ErpLightTestContext
{

    [Fact]
    public async Task Home_lists_archives_reimports_deletes_and_reloads_on_a_new_import()
    {
        Services.GetRequiredService<ApiWebSocketConnection>().ConnectAsync();
        await SignIn();
        using var api = await ServerApi();
        async Task<long[]> Ids(string path) =>
            JsonConvert.DeserializeObject<List<JobCalculationImportInfoDto>>(await api.GetStringAsync(path))!.Select(i => i.Id).ToArray();
        var cut = Render<Home>();
        // A negative index selects the last table, which holds the archive.
        IElement Table(int index) => cut.FindAll("table")[index < 0 ? cut.FindAll("table").Count - 1 : index];
        // Clicks the button at the given index in the first row of the table that contains the
        // text.
        void Click(int table, string row, int button) =>
            Table(table).QuerySelectorAll("tr").First(r => r.TextContent.Contains(row)).QuerySelectorAll("button")[button].Click();

        cut.WaitForAssertion(() => Assert.Contains("Rahmen R-7", Table(0).TextContent));
        Assert.Matches(@"1\s*Warnungen", cut.Find(".mud-card").TextContent);
        Assert.Contains("Konsole K-12", Table(1).TextContent);

        // The second button of a row in the first table archives it: the row moves to the last
        // table and 401 appears under assemblies/archived.
        Click(0, "Gehäuse G-100", 1);
        cut.WaitForAssertion(() => Assert.Contains("Gehäuse G-100", Table(-1).TextContent));
        Assert.Contains(401, await Ids("assemblies/archived"));

        // In the archive the first button re-imports, taking 401 out of the archive again.
        Click(-1, "Gehäuse G-100", 0);
        cut.WaitForAssertion(() => Assert.DoesNotContain("Gehäuse G-100", Table(-1).TextContent));
        Assert.DoesNotContain(401, await Ids("assemblies/archived"));

        Click(-1, "Deckel D-5", 1);
        cut.WaitForAssertion(() => Assert.DoesNotContain("Deckel D-5", cut.Markup));
        Assert.DoesNotContain(404, await Ids("assemblies/pending"));

        // Deleting Konsole K-12 empties the page, and assembly 1000 must then be gone on the
        // server.
        Click(1, "Konsole K-12", 1);
        cut.WaitForAssertion(() => Assert.Contains("Keine importierten Aufträge", cut.Markup));
        Assert.Equal(HttpStatusCode.NotFound, (await api.GetAsync("assemblies/1000")).StatusCode);

        // Posted straight to the server, so the new row is expected to arrive through the socket
        // connection started above.
        await api.PostAsync("imports", new StringContent(
            """{"type":"Wsi4","name":"Winkel W-3","assembly":{"partId":"W-3","name":"Winkel W-3","amount":1}}""", Encoding.UTF8, "application/json"));
        cut.WaitForAssertion(() => Assert.Contains("Winkel W-3", Table(0).TextContent));

        // Reads the server's private socket set so the test can drop every open connection.
        var sockets = (ConcurrentDictionary<WebSocket, byte>)typeof(Sockets).GetField("_sockets", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(ServerServices.GetRequiredService<Sockets>())!;
        var dropped = sockets.Keys.ToList();
        dropped.ForEach(socket => socket.Abort());
        await Services.GetRequiredService<IAuthenticationService>().StartLogIn();
        // Waits up to ten seconds for a socket not among the dropped ones, which shows the client
        // reconnected.
        Assert.True(SpinWait.SpinUntil(() => sockets.Keys.Any(socket => !dropped.Contains(socket)), TimeSpan.FromSeconds(10)));
        await api.PostAsync("imports", new StringContent(
            """{"type":"Wsi4","name":"Stütze S-9","assembly":{"partId":"S-9","name":"Stütze S-9","amount":1}}""", Encoding.UTF8, "application/json"));
        cut.WaitForAssertion(() => Assert.Contains("Stütze S-9", Table(0).TextContent));
    }
}
