namespace Torvilix.ErpLight.Client
{
    public partial class App
    {
    }
}
