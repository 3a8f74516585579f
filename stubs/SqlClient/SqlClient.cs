// Stand-in for System.Data.SqlClient: SQL Server can't be had here, so the HSD database runs on
// MariaDB. Only the members that Core.Dal and its callers use, each handing on to MySqlConnector.
// Compiled into the Core project, in namespace Core, so Dal.cs binds to these types as written.
using System;
using System.Data;
using MySqlConnector;

namespace Core
{
    public class SqlConnection : IDisposable
    {
        internal readonly MySqlConnection Connection;

        public SqlConnection(string connectionString)
        {
            Connection = new MySqlConnection(connectionString);
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class SqlParameter
    {
        internal readonly MySqlParameter Parameter;

        /// <summary>
        /// "@CountryCode" names the procedure's parameter CountryCode.
        /// </summary>
        public SqlParameter(string parameterName, object value)
        {
            Parameter = new MySqlParameter(parameterName.TrimStart('@'), value ?? DBNull.Value);
        }
    }

    public class SqlParameterCollection
    {
        private readonly MySqlCommand command;

        internal SqlParameterCollection(MySqlCommand command)
        {
            this.command = command;
        }

        public void AddRange(SqlParameter[] values)
        {
            foreach (SqlParameter value in values)
                command.Parameters.Add(value.Parameter);
        }
    }

    public class SqlCommand
    {
        internal readonly MySqlCommand Command;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            Command = new MySqlCommand(cmdText, connection.Connection);
            Parameters = new SqlParameterCollection(Command);
        }

        public SqlParameterCollection Parameters { get; private set; }

        public CommandType CommandType
        {
            get { return Command.CommandType; }
            set { Command.CommandType = value; }
        }

        public int CommandTimeout
        {
            get { return Command.CommandTimeout; }
            set { Command.CommandTimeout = value; }
        }

        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new SqlDataReader(Command.ExecuteReader(behavior));
        }

        public int ExecuteNonQuery()
        {
            return Command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Closing the reader closes the connection it was opened with.
    /// </summary>
    public class SqlDataReader : IDisposable
    {
        private readonly MySqlDataReader reader;

        internal SqlDataReader(MySqlDataReader reader)
        {
            this.reader = reader;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    public class SqlDataAdapter
    {
        private readonly MySqlDataAdapter adapter;

        public SqlDataAdapter(SqlCommand selectCommand)
        {
            adapter = new MySqlDataAdapter(selectCommand.Command);
        }

        public int Fill(DataTable dataTable)
        {
            return adapter.Fill(dataTable);
        }

        public int Fill(DataSet dataSet)
        {
            return adapter.Fill(dataSet);
        }
    }
}
