using System;
using Node.Core.Biz.Interfaces.Task;
using Node.Core.Biz.Manageable.Parameters;
using Node.Core.Biz.Objects;

namespace Node.Example
{
    /// <summary>
    /// The shortest host: runs one task of task.config as the node does.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Run(args[0]);
        }

        /// <summary>
        /// Opens an operation log for the task, creates its process class and calls Execute.
        /// </summary>
        public static void Run(string taskName)
        {
            Task task = new TaskManager("task.config").GetTask(taskName);
            ProcParam param = new ProcParam();
            param.OpLogID = OperationLog.Open(taskName);
            IProcess process = (IProcess)Activator.CreateInstance(Type.GetType(task.ProcessClass, true));
            process.Execute(task.InputParameters, param);
        }
    }
}
