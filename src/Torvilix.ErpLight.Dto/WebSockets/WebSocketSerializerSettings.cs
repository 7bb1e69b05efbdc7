/*
 * Json.NET settings that write each object's type name, so message subtypes deserialize correctly.
 */
using Newtonsoft.Json;

namespace Torvilix.ErpLight.Dto.WebSockets;

public class WebSocketSerializerSettings : JsonSerializerSettings
{
  public WebSocketSerializerSettings()
  {
    TypeNameHandling = TypeNameHandling.Objects;
  }
}
