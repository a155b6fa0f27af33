/*
 * Asks a device for its version number over the current connection. It wraps one
 * GetVersionNumberTask in a task batch, queues the batch on the connection and waits briefly. It
 * then copies the task's outcome into a TaskResult.
 */
using System.Threading;
using Core.ApiInterfaces;
using Connection.CombiB30Tasks.AuditTasks;
using Connection.Dto;
using Connection.Interfaces;

namespace Core.Functions
{
    internal class CombiB30CommonFunctions
    {
        private readonly IConnections _connections;


        internal CombiB30CommonFunctions(IConnections connections)
        {
            _connections = connections;
        }



        internal ITaskResult GetVersionNumber(DeviceType device, CancellationToken cancellationToken)
        {
            // Starts as a failure so that a missing current connection returns this "Error" result
            // unchanged.
            var result = new TaskResult
            {
                HasError = true,
                Message = "Error"
            };

            if (_connections.CurrentConnection != null)
            {
                var connection = _connections.CurrentConnection;
                // The device enum value is passed to the task as a byte.
                var getVersionNumberTask = new GetVersionNumberTask((byte)device);
                var tasksDto = new CombiBTasksDto(cancellationToken);
                tasksDto.Add(getVersionNumberTask);
                ((IExecutionConnection)connection).Add(tasksDto);
                // Waits at most one second, and the task's outcome is read next whether or not the
                // wait finished in time.
                tasksDto.WaitingTask.Wait(new System.TimeSpan(0, 0, 1));
                if (getVersionNumberTask.TaskResult == Connection.CombiBTaskInterfaces.Result.NoError)
                {
                    result.HasError = false;
                    result.Message = "Successful";
                    // The payload is set only on success.
                    result.PayLoad = getVersionNumberTask.ResultValue;
                }
                else
                {
                    result.HasError = true;
                    result.Message = "Get version number failed!";
                }
            }

            return result;
        }
    }
}
