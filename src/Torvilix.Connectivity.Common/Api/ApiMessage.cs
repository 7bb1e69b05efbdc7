#nullable enable

namespace Torvilix.Connectivity.Common.Api
{
    /// <summary>
    /// UI API error entity
    /// </summary>
    /// <param name="DebugMessage">
    /// Error debug message that would be useful to analyze.
    /// This should not be shown on UI directly as it will not be meaningful to the user(they should not even see errors, anyway).
    /// </param>
    /// <param name="Severity">Error severity.<see cref="ApiMessageSeverity"/></param>
    /// <param name="Source">Error source, i.e the service name where the error source from.<see cref="ApiMessageServiceName"/></param>
    /// <param name="Code">
    /// Error code to determine the error source component within the source service.
    /// For example, if master data and being the source then this code can be MD-001, MD-002 for DB connection issue etc
    /// </param>
    public record ApiMessage(string DebugMessage, string Source, string Severity, int Code);

    /// <summary>
    /// Provides API message instance just for creating both instance
    /// </summary>
    public class ApiMessageBuilder
    {
        /// <summary>
        /// All four fields start null, so Validate can tell a value that was never set from one
        /// that was.
        /// </summary>
        private string? _debugMessage;
        /// <summary>
        /// This is nullable so that zero is a valid code and only a missing SetCode call fails.
        /// </summary>
        private int? _code;
        private string? _source;
        private string? _severity;

        public ApiMessageBuilder SetMessage(string message)
        {
            _debugMessage = message;
            return this;
        }
        public ApiMessageBuilder SetCode(int code)
        {
            _code = code;
            return this;
        }
        public ApiMessageBuilder SetSource(string source)
        {
            _source = source;
            return this;
        }
        public ApiMessageBuilder SetSeverity(string severity)
        {
            _severity = severity;
            return this;
        }
        /// <summary>
        /// AsError, AsWarning and AsInformation overwrite any earlier SetSeverity, and the last
        /// call wins.
        /// </summary>
        public ApiMessageBuilder AsError()
        {
            _severity = ApiMessageSeverity.Error;
            return this;
        }
        public ApiMessageBuilder AsWarning()
        {
            _severity = ApiMessageSeverity.Warning;
            return this;
        }
        public ApiMessageBuilder AsInformation()
        {
            _severity = ApiMessageSeverity.Info;
            return this;
        }
        /// <summary>
        /// Each call validates again and builds a new record from the current fields, so the
        /// builder stays reusable.
        /// </summary>
        public ApiMessage Build()
        {
            return Validate();
        }

        public static ApiMessageBuilder New()
        {
            return new ApiMessageBuilder();
        }

        /// <summary>
        /// This sets no source, so the caller must chain SetSource before Build or Build throws
        /// EmptySourceException.
        /// </summary>
        public static ApiMessageBuilder FromException(Exception e)
        {
            return New()
                .SetMessage(e.Message)
                .SetCode(ApiMessageCodes.UnexpectedException)
                .AsError();
        }

        public ApiMessageBuilder() { } // For clarity purpose

        // Copy constructor
        private ApiMessageBuilder(ApiMessage message)
        {
            // The null check runs before the field reads, which would otherwise throw
            // NullReferenceException.
            _ = message ?? throw new ArgumentNullException(nameof(message));
            _debugMessage = message.DebugMessage;
            _code = message.Code;
            _severity = message.Severity;
            _source = message.Source;
        }

        /// <summary>
        /// Checks run in the order message, source, severity, code, and only the first gap is
        /// reported. Empty strings fail but whitespace passes.
        /// </summary>
        private ApiMessage Validate()
        {
            if (string.IsNullOrEmpty(_debugMessage))
            {
                throw ApiMessageException.EmptyMessageException();
            }
            if (string.IsNullOrEmpty(_source))
            {
                throw ApiMessageException.EmptySourceException();
            }
            if (string.IsNullOrEmpty(_severity))
            {
                throw ApiMessageException.EmptySeverityException();
            }
            if (_code is null)
            {
                throw ApiMessageException.EmptyCodeException();
            }
            return new ApiMessage(_debugMessage, _source, _severity, _code.Value);
        }
    }

    public class ApiMessageException : Exception
    {
        public ApiMessageException() { }
        public ApiMessageException(string message) : base(message) { }
        public ApiMessageException(string message, Exception inner)
            : base(message, inner) { }

        public static ApiMessageException EmptyMessageException() 
        {
            return new("Message cannot be empty");
        }
        public static ApiMessageException EmptyCodeException() 
        {
            return new("Code cannot be empty");
        }
        public static ApiMessageException EmptySeverityException() 
        {
            return new("Severity cannot be empty");
        }
        public static ApiMessageException EmptySourceException() 
        {
            return new("Source cannot be empty");
        }
    }
}
