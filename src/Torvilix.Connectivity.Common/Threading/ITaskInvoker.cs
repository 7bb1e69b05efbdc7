namespace Torvilix.Connectivity.Common.Threading;

/// <summary>
/// This abstracts the tast running mechanism
/// <remarks>Any logic that any UI layer need to run as task will be wrapped with <see cref="ITaskInvoker"/></remarks>
/// </summary>
public interface ITaskInvoker
{
    /// <summary>
    /// It returns a Task, so callers can await completion of the action.
    /// </summary>
    Task Run(Action action);
}
