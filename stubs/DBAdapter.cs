// Stand-in for the node's data access library, over PostgreSQL with Npgsql: a named connection
// string from the host's App.config, and data adapters remembered by name so that what was filled
// can be saved back.
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace Node.Lib.Data
{
    /// <summary>
    /// Fills and saves tables over one database connection.
    /// </summary>
    public class DBAdapter
    {
        private NpgsqlConnection connection;
        private Dictionary<string, NpgsqlDataAdapter> adapters = new Dictionary<string, NpgsqlDataAdapter>();

        public DBAdapter(string name)
        {
            connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings[name].ConnectionString);
        }

        private NpgsqlConnection Open()
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            return connection;
        }

        private NpgsqlDataAdapter CreateAdapter(string name, string sql)
        {
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, Open());
            new NpgsqlCommandBuilder(adapter);
            adapters[name] = adapter;
            return adapter;
        }

        /// <summary>
        /// Fills the table and remembers its adapter under the name.
        /// </summary>
        public void GetDataTable(string name, string sql, DataTable table)
        {
            CreateAdapter(name, sql).Fill(table);
        }

        /// <summary>
        /// Fills a table of that name in the data set and remembers its adapter under the name.
        /// </summary>
        public void GetDataSet(string name, string sql, DataSet dataSet)
        {
            CreateAdapter(name, sql).Fill(dataSet, name);
        }

        /// <summary>
        /// Saves the table's changes through the adapter of that name; returns the rows saved.
        /// </summary>
        public int UpdateDataTable(string name, DataTable table)
        {
            return adapters[name].Update(table);
        }

        /// <summary>
        /// Saves the changes of the data set's table of that name; returns the rows saved.
        /// </summary>
        public int UpdateDataSet(string name, DataSet dataSet)
        {
            return adapters[name].Update(dataSet, name);
        }

        public int ExecuteNonQuery(string sql)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(sql, Open()))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Closes the connection; the next call opens it again.
        /// </summary>
        public void Close()
        {
            connection.Close();
        }
    }
}
