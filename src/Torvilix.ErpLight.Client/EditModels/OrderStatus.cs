/*
 * Order states; the default enum value 0 is NotStarted.
 */
namespace Torvilix.ErpLight.Client.EditModels;

public enum OrderStatus
{
    NotStarted,
    Offerte,
    Auftrag,
    Import,
    Ready,
    Released
}
