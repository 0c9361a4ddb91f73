// Stand-in for the node's process contract and run parameters: the node creates a task's process
// class and calls Execute with the task's input parameters and this run's operation log.
namespace Node.Core.Biz.Interfaces.Task
{
    using Node.Core.Biz.Manageable.Parameters;

    /// <summary>
    /// A scheduled process that the node runs for a task.
    /// </summary>
    public interface IProcess
    {
        void Execute(string[] inputParameters, ProcParam param);
    }
}

namespace Node.Core.Biz.Manageable.Parameters
{
    /// <summary>
    /// What the node hands a process for one run.
    /// </summary>
    public class ProcParam
    {
        public int OpLogID { get; set; }

        public string TransactionID { get; set; }
    }
}
