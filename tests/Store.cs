using System;
using System.Configuration;
using System.Data;
using System.IO;
using Node.Core.Biz.Manageable.Parameters;
using Node.Core.Biz.Objects;
using Node.Example;
using Npgsql;

namespace Node.RCRA.Tests
{
    /// <summary>
    /// The tests' own access to the database, the stand-in node's folder and the mail sink's output.
    /// </summary>
    internal static class Store
    {
        public const string NodeFolder = "/tmp/rcra/node";
        public const string MailLog = "/tmp/rcra/smtp.log";

        public static DataTable Sql(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["RCRAHandler"].ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                connection.Open();
                DataTable table = new DataTable();
                table.Load(command.ExecuteReader());
                return table;
            }
        }

        /// <summary>
        /// Empties the tables and the node folder, then adds an unsent record per handler ID,
        /// numbered from 1.
        /// </summary>
        public static void Reset(params string[] handlerIDs)
        {
            Sql("delete from SYS_NODE_LOG; delete from EX_RCRA_SUB_DTL; delete from EX_RCRA_DATA; update SYS_IDENTITY_CODE set CUR_NUMBER = 0");
            foreach (string transaction in Directory.GetDirectories(NodeFolder))
            {
                Directory.Delete(transaction, true);
            }
            for (int i = 0; i < handlerIDs.Length; i++)
            {
                AddHandler(i + 1, handlerIDs[i]);
            }
        }

        public static void AddHandler(int submissionID, string handlerID)
        {
            Sql("insert into EX_RCRA_DATA values (@p0, @p1, @p2, @p3, null)", submissionID, handlerID, "Accomack", "0");
        }

        /// <summary>
        /// Runs the submit task as the host does and returns the newest transaction ID.
        /// </summary>
        public static string Submit()
        {
            Program.Run("RCRA Submit");
            return (string)Sql("select EPA_TRANSITION_ID from SYS_NODE_LOG order by SYS_NODE_LOG_ID desc limit 1").Rows[0][0];
        }

        public static void SetStatus(string transactionID, string status)
        {
            File.WriteAllText(Path.Combine(NodeFolder, transactionID, "status"), status);
        }

        public static ProcParam Param(string taskName)
        {
            ProcParam param = new ProcParam();
            param.OpLogID = OperationLog.Open(taskName);
            return param;
        }

        public static string[] Parameters(string taskName)
        {
            return new TaskManager("task.config").GetTask(taskName).InputParameters;
        }

        /// <summary>
        /// Returns what the action wrote to standard output, where the operation log goes.
        /// </summary>
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString();
        }
    }
}
