/*
 * Service identifiers meant for ApiMessage.Source. Build rejects only a null or empty Source, so
 * it accepts any other string.
 */
namespace Torvilix.Connectivity.Common.Api
{
    /// <summary>
    /// API message service name
    /// </summary>
    public static class ApiMessageServiceName
    {
        public const string AocBackendService = "kodi.optimizer.aocbackend";
        public const string MasterDataService = "kodi.masterdata";
        public const string ErpLightService = "kodi.optimizer.erplight";
    }
}
