/*
 * States a task row can show, with NotDone as zero.
 */
namespace BrivaTec.Framework.ScenarioSystem.TaskList
{
    public enum TaskState
    {
        NotDone = 0,
        Failed = 1,
        Succeeded = 2,
    }
}
