/*
 * Abstract base record, so only concrete subtypes are ever instantiated and sent.
 */
namespace Torvilix.ErpLight.Dto.WebSockets;

public abstract record WebSocketMessage;
