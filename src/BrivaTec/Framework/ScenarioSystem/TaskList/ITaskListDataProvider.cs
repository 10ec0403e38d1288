/*
 * Supplies task data keyed by step ID to the task list UI.
 */
using System.Collections.Generic;

namespace BrivaTec.Framework.ScenarioSystem.TaskList
{
    public interface ITaskListDataProvider
    {
        Dictionary<string, TaskData> TaskDataDictionary { get; }
    }
}
