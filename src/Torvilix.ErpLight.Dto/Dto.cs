/*
 * Immutable records carry JSON payloads: an error envelope holding message and severity pairs, and
 * an assembly with its orders and tasks, wrapped in two types of identical shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torvilix.ErpLight.Dto
{
    public record ApiError
    {
        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing, matching the JSON
        /// "ErrorMessages" property to the parameter by name.
        /// </summary>
        [JsonConstructor]
        public ApiError(params ApiErrorMessage[] ErrorMessages)
        {
            this.ErrorMessages = ErrorMessages;
        }

        /// <summary>
        /// A bare string becomes one message with severity "Error", so new ApiError("x") holds the
        /// single entry ("x", "Error").
        /// </summary>
        public ApiError(string message) : this(new ApiErrorMessage(message, "Error"))
        {
        }

        public ApiErrorMessage[] ErrorMessages { get; init; }

        public void Deconstruct(out ApiErrorMessage[] ErrorMessages)
        {
            ErrorMessages = this.ErrorMessages;
        }
    }

    public record ApiErrorMessage(string Message, string Severity);

    public record AssemblyContainerDto(
        AssemblyDto Assembly,
        IReadOnlyCollection<OrderDto> Orders,
        IReadOnlyCollection<TaskDto> Tasks);

    public record AssemblyDto(
        long Id,
        long? SalesOrderId,
        string ExtSalesOrderId,
        string ExtAssemblyId,
        string Name,
        string ProjectName,
        string ExtPartId,
        string DrawingNumber,
        string RevisionNumber,
        int Amount,
        string Priority,
        string OrderStatus,
        System.DateTimeOffset Deadline,
        string Notes,
        bool IsVirtual,
        System.DateTimeOffset ImportTime,
        int VersionIncrement,
        bool Initialized,
        string ImportCorrelationId,
        string ExecutionStatus);

    /// <summary>
    /// Record equality compares the collections by reference, and a value of this type never equals
    /// an AssemblyContainerDto even with identical members.
    /// </summary>
    public record AssemblyUpdateDto(
        AssemblyDto Assembly,
        IReadOnlyCollection<OrderDto> Orders,
        IReadOnlyCollection<TaskDto> Tasks);
}
