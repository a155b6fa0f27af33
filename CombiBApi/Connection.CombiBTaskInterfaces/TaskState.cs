/*
 * States of a task; the shown tasks start UnderConstruction and end TaskCompleted.
 */
namespace Connection.CombiBTaskInterfaces
{
    public enum TaskState
    {
        NotReceived,
        Received,
        UnderConstruction,
        TaskCompleted
    }
}
