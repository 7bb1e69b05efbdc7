namespace Torvilix.ErpLight.Client
{
    public partial class _Imports
    {
    }
}
