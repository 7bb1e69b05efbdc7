/*
 * Exposes incoming WebSocket messages as an observable stream.
 */
using Torvilix.ErpLight.Dto.WebSockets;

namespace Torvilix.ErpLight.Client.Services.WebSockets;

public interface IWebSocket
{
    IObservable<WebSocketMessage> MessageStream { get; }
}
