/*
 * Builds a "taskInfo" command that sends one task id under "taskId".
 */
using Network;
using ServerSide.Commands;

namespace ServerSide.Commands
{
    public class TaskInfoCommand : GameCommandBase
    {
        public const string EVENT = "taskInfo";

        public TaskInfoCommand(int taskId) : base("taskInfo")
        {
            TaskId = taskId;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        [AmfProperty("taskId")]
        public int TaskId { get; private set; }
    }
}
