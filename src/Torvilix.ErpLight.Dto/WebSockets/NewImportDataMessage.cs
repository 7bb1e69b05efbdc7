/*
 * Has no fields; only its runtime type distinguishes this socket message.
 */
namespace Torvilix.ErpLight.Dto.WebSockets;

public record NewImportDataMessage : WebSocketMessage;
