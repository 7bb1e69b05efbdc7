/*
 * Severity strings that AsError, AsWarning and AsInformation write into ApiMessage.Severity.
 */
namespace Torvilix.Connectivity.Common.Api
{
    public static class ApiMessageSeverity
    {
        public const string Info = "info";
        public const string Warning = "warning";
        public const string Error = "error";
    }
}
