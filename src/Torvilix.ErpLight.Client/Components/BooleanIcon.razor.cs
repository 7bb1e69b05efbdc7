/*
 * Code-behind that gives the component a required boolean Value parameter.
 */
using Microsoft.AspNetCore.Components;

namespace Torvilix.ErpLight.Client.Components;

public partial class BooleanIcon
{
    [Parameter]
    [EditorRequired]
    public bool Value { get; set; }
}
