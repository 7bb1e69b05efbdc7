/*
 * Has no fields, so receivers tell it apart only by its type.
 */
namespace Torvilix.ErpLight.Dto.WebSockets;

public record HeartbeatMessage : WebSocketMessage;
