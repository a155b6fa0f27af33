/*
 * A plain ITaskResult; a new instance has HasError false and a null Message and PayLoad.
 */
namespace Core.ApiInterfaces
{
    public class TaskResult : ITaskResult
    {
        public bool HasError { get; set; }
        public string Message { get; set; }
        public object PayLoad { get; set; }
    }
}
