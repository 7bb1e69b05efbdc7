/*
 * Holds the client's URL paths in one place. Private section prefixes are combined into public
 * paths by interpolated constant strings. Paths that need a record id are built by small helper
 * methods.
 */
namespace Torvilix.ErpLight.Client.Services
{
    internal static class Routes
    {
        internal const string Home = "/";
        internal const string Assemblies = "/assemblies";
        /// <summary>
        /// The prefix stays private and only the composed paths are exposed, so Worker gives
        /// /worker/workers, /worker/skills and /worker/priority.
        /// </summary>
        private const string Worker = "/worker";
        internal const string Workers = $"{Worker}/workers";
        internal const string WorkerSkills = $"{Worker}/skills";
        internal const string WorkerPriority = $"{Worker}/priority";
        private const string Workplace = "/workplace";
        internal const string Workplaces = $"{Workplace}/workplaces";
        internal const string WorkplaceSkills = $"{Workplace}/skills";
        internal const string WorkplacePriority = $"{Workplace}/priority";

        private const string Common = "/common";
        internal const string ConfigEvaluation = $"{Common}/configevaluation";
        internal const string ResourceGroups = $"{Common}/resourcegroups";
        internal const string SkillGroups = $"{Common}/skillgroups";
        internal const string GroupingCriteria = $"{Common}/groupingcriteria";
        private const string Stock = "/stock";
        internal const string StockLocation = $"{Stock}/location";
        
        internal const string Calendar = "/calendars";
        private const string Export = "/export";
        internal const string ExportStatus = $"{Export}/status";
        internal const string About = $"/about";
        internal const string Admin = $"/admin";

        /// <summary>
        /// Each helper writes the long id straight into the path, so AssemblyEdit(42) gives
        /// /assemblies/edit/42.
        /// </summary>
        internal static string ImportWithoutSalesOrder(long id) => $"/assemblies/importWithoutSalesOrder/{id}";
        internal static string Import(long id) => $"/assemblies/import/{id}";
        internal static string AssemblyEdit(long id) => $"/assemblies/edit/{id}";
        /// <summary>
        /// Builds on AssemblyEdit and appends a query string, so 7 gives
        /// /assemblies/edit/7?forceDirtyOnLoad=true.
        /// </summary>
        internal static string AssemblyEditWithDirtyFlag(long id) => $"{AssemblyEdit(id)}?forceDirtyOnLoad=true";
    }
}
