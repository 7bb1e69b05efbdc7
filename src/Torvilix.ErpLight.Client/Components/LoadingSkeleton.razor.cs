using MudBlazor;

namespace Torvilix.ErpLight.Client.Components;

public partial class LoadingSkeleton
{
}
