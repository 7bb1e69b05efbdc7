/*
 * Opens one web socket to the API for the signed-in user's tenant and republishes each incoming
 * JSON message on an observable stream. ConnectAsync subscribes to user changes, and each non-null
 * user triggers ConnectInternal. ConnectInternal connects, then loops receiving messages until a
 * close frame, an error or cancellation ends it. While a connection is opening or open, the
 * _connecting and _connected flags turn later triggers into no-ops. Dispose cancels the loop and
 * ends the subscription.
 */
using System.Net.WebSockets;
using Torvilix.Connectivity.Common.Reactive;
using Torvilix.ErpLight.Client.Services.Authentication;
using Torvilix.ErpLight.Client.Services.Configuration;
using Torvilix.ErpLight.Dto.WebSockets;
using Newtonsoft.Json;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace Torvilix.ErpLight.Client.Services.WebSockets;

public sealed class ApiWebSocketConnection : IWebSocket, IDisposable
{
    private readonly ILogger<ApiWebSocketConnection> _logger;
    private readonly IAuthenticationService _authenticationService;
    /// <summary>
    /// Backs MessageStream and receives each non-empty deserialized message.
    /// </summary>
    private readonly Subject<WebSocketMessage> _messages;
    private readonly CancellationTokenSource _cts;
    private readonly JsonSerializerSettings _serializerSettings;
    private IDisposable? _connectSubscription;
    private bool _connecting;
    private bool _connected;

    public ApiWebSocketConnection(ILogger<ApiWebSocketConnection> logger, IAuthenticationService authenticationService)
    {
        _logger = logger;
        _authenticationService = authenticationService;
        _messages = new Subject<WebSocketMessage>();
        _cts = new CancellationTokenSource();
        _serializerSettings = new WebSocketSerializerSettings();
    }

    public void Dispose()
    {
        _cts.Cancel();
        _connectSubscription?.Dispose();
    }

    public void ConnectAsync()
    {
        // Nothing connects until this is called, and the subscription is stored so Dispose can end
        // it.
        _connectSubscription = _authenticationService.UserChanged.WhereNotNull()
            .DoAsync(async user => await ConnectInternal(user, _cts.Token))
            .Subscribe();
    }

    public IObservable<WebSocketMessage> MessageStream => _messages.WhereNotNull();

    private async Task ConnectInternal(AuthenticatedUser user, CancellationToken cancellation)
    {
        if (_connected || _connecting)
        {
            _logger.LogInformation("websocket already connected");
            return;
        }

        _connecting = true;
        // A base URL B and a first tenant T give B/T. With no user info or no tenant, the last
        // segment is empty.
        string url = $"{SettingsProvider.WebSocketUrl}/{user.UserInfo?.Tenant.FirstOrDefault()}";
        _logger.LogInformation("Try to connect to web socket {url}", url);

        using ClientWebSocket webSocket = new ClientWebSocket();

        try
        {
            await webSocket.ConnectAsync(new Uri(url), cancellation);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "failed to connect to web socket");
            // Clearing the flag on failure lets the next user emission retry.
            _connecting = false;
            return;
        }

        _connecting = false;
        _connected = true;

        // A message longer than 2048 bytes arrives over several reads. A 5000-byte message takes
        // reads of 2048, 2048 and 904 bytes, appended in order to readStream.
        ArraySegment<byte> receiveBuffer = new ArraySegment<byte>(new byte[2048]);
        try
        {
            while (!cancellation.IsCancellationRequested)
            {
                using MemoryStream readStream = new MemoryStream();

                WebSocketReceiveResult res;
                while (true)
                {
                    res = await webSocket.ReceiveAsync(receiveBuffer, cancellation);
                    readStream.Write(receiveBuffer.Array!, receiveBuffer.Offset, res.Count);

                    if (res.EndOfMessage)
                    {
                        break;
                    }
                }

                readStream.Seek(0, SeekOrigin.Begin);
                string body = Encoding.UTF8.GetString(readStream.ToArray());

                if (!string.IsNullOrEmpty(body))
                {
                    WebSocketMessage message = JsonConvert.DeserializeObject<WebSocketMessage>(body, _serializerSettings)!;
                    _messages.OnNext(message);
                }

                // The loop ends on a close frame. Cancellation from Dispose ends it through the
                // exception path below instead.
                if (res.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "web socket connection lost");
        }
        finally
        {
            // Resetting _connected lets a later user emission open a new connection.
            _connected = false;
        }
    }
}
