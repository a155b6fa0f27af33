/*
 * Outcome of an operation: an error flag, a message and an untyped payload that callers must cast.
 */
namespace Core.ApiInterfaces
{
    public interface ITaskResult
    {
        bool HasError { get; set; }
        string Message { get; set;}
        object PayLoad { get; set; }
    }
}
