/*
 * Receives tasks, packed as one CombiBTasksDto, through its single Add method.
 */
using Connection.Dto;

namespace Connection.Interfaces
{
    public interface IExecutionConnection
    {
        void Add(CombiBTasksDto combiBTasksDto);
    }
}
