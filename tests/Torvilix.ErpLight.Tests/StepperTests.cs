/*
 * Renders stepper components with bUnit on top of MudBlazor services and a fake HTTP handler,
 * clicks the "Weiter" button and reads the active step index. An unchanged index shows that the
 * step was refused, and the snackbar messages show why. The fake API returns one customer for the
 * customer list and never answers the sync-state request. The web socket stub never emits
 * anything.
 */
using System.Net;
using System.Reactive.Linq;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using MudExtensions;
using MudExtensions.Utilities;
using Newtonsoft.Json;
using Torvilix.ErpLight.Client.Components.Steppers;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Client.Services.Api;
using Torvilix.ErpLight.Client.Services.WebSockets;
using Torvilix.ErpLight.Dto;
using Torvilix.ErpLight.Dto.WebSockets;

namespace Torvilix.ErpLight.Tests;

public class StepperTests : BunitContext, IAsyncLifetime
{
    public StepperTests()
    {
        // In loose mode, JS interop calls made by MudBlazor components return default values
        // instead of failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddSingleton<BusyProvider>();
        Services.AddSingleton<ThemeService>();
        Services.AddSingleton(new ApiService(new HttpClient(new Api()) { BaseAddress = new Uri("http://api/") }));
        Services.AddSingleton<IWebSocket>(new NoWebSocket());
    }

    public Task InitializeAsync() => Task.CompletedTask;

    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    private IEnumerable<string?> Messages => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    /// <summary>
    /// A MudPopoverProvider is rendered next to the stepper because MudBlazor popover-based
    /// components, such as the date picker, need one in the render tree. Status is passed only to
    /// StepperVerkaufsauftrag.
    /// </summary>
    private IRenderedComponent<IComponent> RenderStepper(Type stepper) => Render(builder =>
    {
        builder.OpenComponent<MudPopoverProvider>(0);
        builder.CloseComponent();
        builder.OpenComponent(1, stepper);
        builder.AddComponentParameter(2, "ImportId", "1");
        builder.AddComponentParameter(3, "LocalizedStrings", new StepperLocalizedStrings { Next = "Weiter" });
        if (stepper == typeof(StepperVerkaufsauftrag))
            builder.AddComponentParameter(4, "Status", OrderStatus.Auftrag);
        builder.CloseComponent();
    });

    /// <summary>
    /// Single throws unless exactly one button has the trimmed text "Weiter", the Next label passed
    /// in RenderStepper. The method returns the active step index read after the click.
    /// </summary>
    private static async Task<int> Next(IRenderedComponent<IComponent> cut)
    {
        await cut.FindAll("button").Single(b => b.TextContent.Trim() == "Weiter").ClickAsync(new MouseEventArgs());
        return cut.FindComponent<MudStepperExtended>().Instance.GetActiveIndex();
    }

    [Fact]
    public async Task CustomerMustBeChosen()
    {
        var cut = RenderStepper(typeof(StepperVerkaufsauftrag));
        Assert.Equal(0, await Next(cut));
        Assert.Contains("Kein Kunde ausgewählt", Messages);

        // Clicking the first table row selects the only customer that the fake API returns.
        await cut.Find("tbody tr").ClickAsync(new MouseEventArgs());
        Assert.Equal(1, await Next(cut));
    }

    [Theory]
    [InlineData(typeof(NoSalesOrder), -1)]
    [InlineData(typeof(NoSalesOrder), 0)]
    [InlineData(typeof(ZeroAdmin), -1)]
    [InlineData(typeof(ZeroAdmin), 0)]
    public async Task DeadlineMustNotLieInThePast(Type stepper, int days)
    {
        var cut = RenderStepper(stepper);
        var picker = cut.FindComponent<MudDatePicker>();
        await cut.InvokeAsync(() => picker.Instance.DateChanged.InvokeAsync(DateTime.Today.AddDays(days)));
        // A deadline one day in the past keeps the stepper at step 0 and shows the message. Today
        // is accepted, and the stepper moves to step 1.
        Assert.Equal(days < 0 ? 0 : 1, await Next(cut));
        Assert.Equal(days < 0, Messages.Contains("Enddatum liegt in der Vergangenheit"));
    }

    private sealed class Api : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            request.RequestUri!.AbsolutePath switch
            {
                "/erpcommunication/syncstate" => new TaskCompletionSource<HttpResponseMessage>().Task,
                "/customers" => Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(JsonConvert.SerializeObject(new[] { new CustomerDto(7, "K-7", "Kunde AG", "", "", "CH", "8000", "Zürich") }))
                }),
                _ => Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound)),
            };
    }

    private sealed class NoWebSocket : IWebSocket
    {
        public IObservable<WebSocketMessage> MessageStream => Observable.Never<WebSocketMessage>();
    }
}
