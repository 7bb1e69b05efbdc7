/*
 * Integer codes stored in ApiMessage.Code. The builder's Validate only checks that a code was set,
 * so it accepts any int, including values not listed here.
 */
namespace Torvilix.Connectivity.Common.Api
{
    public static class ApiMessageCodes
    {
        /// <summary>
        /// Collection of different API message codes.
        /// </summary>
        public const int InputParsingFailed = 1;
        /// <summary>
        /// FromException pairs this code with the exception's Message and Error severity but leaves
        /// Source unset, so Build throws until SetSource is called.
        /// </summary>
        public const int UnexpectedException = 2;
        public const int TimeoutException = 3;

        /// <summary>
        /// Values sit in three bands (1–3, 1001–1005, 2001–2012). These are plain ints, so nothing
        /// stops two names from sharing one value.
        /// </summary>
        public const int DatabaseEntryDoesNotExist = 1001;
        public const int TaskAlreadyUsedInAggregate = 1002;
        public const int NpgsqlException = 1003;
        public const int EntryWasModified = 1004;
        public const int TimeZoneDoesNotExist = 1005;

        public const int ScenarioNotFound = 2001;
        public const int SkillGroupNotFound = 2002;
        public const int InvalidSkillGroup = 2003;
        public const int InvalidTaskAggregate = 2004;
        public const int AssemblyNotFound = 2005;
        public const int NoPinnedScenario = 2006;
        public const int TaskAlreadyFinished = 2007;
        public const int TaskAlreadyStarted = 2008;
        public const int TaskAlreadyStopped = 2009;
        public const int TaskNotStopped = 2010;
        public const int TaskNotRunning = 2011;
        public const int InvalidOperationalUpdate = 2012;
    }
}
