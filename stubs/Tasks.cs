// Stand-in for the node's task configuration and operation logs: tasks are read from the node's
// task.config (XML) beside the running program, and operation logs live in this process only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace Node.Core.Biz.Objects
{
    /// <summary>
    /// Reads the tasks of a task configuration file.
    /// </summary>
    public class TaskManager
    {
        private XmlDocument document = new XmlDocument();

        public TaskManager(string fileName)
        {
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
        }

        /// <summary>
        /// Returns the task of that name, or null when the file has none.
        /// </summary>
        public Task GetTask(string name)
        {
            foreach (XmlElement element in document.SelectNodes("/tasks/task"))
            {
                if (element.GetAttribute("name") == name)
                {
                    return new Task(element);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One configured task: its process class, input parameters, schedule and email receivers.
    /// </summary>
    public class Task
    {
        public Task(XmlElement element)
        {
            ProcessClass = element.GetAttribute("process");
            InputParameters = element.SelectNodes("parameter").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            XmlElement schedule = element["schedule"];
            Schedule = new Schedule();
            Schedule.StartDateTime = schedule == null ? "" : schedule.GetAttribute("start");
            Schedule.EndDateTime = schedule == null ? "" : schedule.GetAttribute("end");
            EmailReceivers = element.SelectNodes("emailReceiver").Cast<XmlNode>().Select(n => n.InnerText).ToList().AsReadOnly();
        }

        public string ProcessClass { get; private set; }

        public string[] InputParameters { get; private set; }

        public Schedule Schedule { get; private set; }

        public ReadOnlyCollection<string> EmailReceivers { get; private set; }
    }

    /// <summary>
    /// A task's schedule, with dates as written in the configuration, e.g. 1/5/2024 9:00.
    /// </summary>
    public class Schedule
    {
        public string StartDateTime { get; set; }

        public string EndDateTime { get; set; }
    }

    /// <summary>
    /// A configured operation (task) and who gets its reports.
    /// </summary>
    public class Operation
    {
        public Operation(string name)
        {
            EmailReceivers = new TaskManager("task.config").GetTask(name).EmailReceivers;
        }

        public ReadOnlyCollection<string> EmailReceivers { get; private set; }
    }

    /// <summary>
    /// An operation log that the host opened in this process for one run of a task.
    /// </summary>
    public class OperationLog
    {
        private static readonly List<string> opened = new List<string>();

        public OperationLog(int id)
        {
            OperationName = opened[id - 1];
        }

        public string OperationName { get; private set; }

        /// <summary>
        /// Opens a log for a run of the named operation and returns its ID, counting from 1.
        /// </summary>
        public static int Open(string operationName)
        {
            lock (opened)
            {
                opened.Add(operationName);
                return opened.Count;
            }
        }
    }
}
