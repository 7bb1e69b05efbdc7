/*
 * Priority levels; the default enum value 0 is Ignore, not Default.
 */
namespace Torvilix.ErpLight.Client.EditModels;

public enum Priority
{
    Ignore,
    Default,
    High,
    Highest
}
