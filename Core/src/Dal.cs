/*
 * Runs one SQL command against the database named by the "HSD" connection string in the
 * application configuration, and returns its outcome in one of four forms: a live reader, a filled
 * DataTable, a filled DataSet, or a count of affected rows. Each static method opens its own
 * connection, adds the caller's parameters, maps the local CommandType onto
 * System.Data.CommandType, then executes. The methods share no state. Only the reader method
 * leaves the connection open for the caller; the others close it through a using block before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;

namespace Core
{
    public class Dal
    {
        /// <summary>
        /// This enum hides System.Data.CommandType inside the class, so the methods name the
        /// framework enum in full when they set cmd.CommandType.
        /// </summary>
        public enum CommandType
        {
            StoredProcedure,
            Text
        }

        /// <summary>
        /// The returned reader owns the open connection, and CommandBehavior.CloseConnection makes
        /// closing or disposing the reader also close that connection, so callers must close it.
        /// pParamList must be non-null here.
        /// </summary>
        public static SqlDataReader GetDataByDataReader(CommandType pCommandType, string pCommand, List<SqlParameter> pParamList)
        {
            SqlDataReader reader = null;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConfigurationManager.ConnectionStrings["HSD"].ConnectionString);
                SqlCommand cmd = new SqlCommand(pCommand, conn);
                conn.Open();
                cmd.Parameters.AddRange(pParamList.ToArray());
                if (pCommandType == CommandType.StoredProcedure)
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                else
                    cmd.CommandType = System.Data.CommandType.Text;


                reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                // If the failure comes before a reader exists, nothing else holds the connection,
                // so it is disposed here before the exception is rethrown.
                if (conn != null) conn.Dispose();
                throw ex;
            }

            return reader;
        }

        public static DataTable GetDatBydataTable(CommandType pCommandType, string pCommand, List<SqlParameter> pParamList)
        {
            DataTable dataTable = new DataTable();

            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["HSD"].ConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(pCommand, conn);
                    // A null list is accepted here and simply adds no parameters.
                    if (pParamList != null) cmd.Parameters.AddRange(pParamList.ToArray());
                    if (pCommandType == CommandType.StoredProcedure)
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    else
                        cmd.CommandType = System.Data.CommandType.Text;

                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    // The connection is already open, so Fill leaves it open and the using block
                    // closes it. Only the command's first result set fills this table.
                    sda.Fill(dataTable);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dataTable;
        }

        public static DataSet GetDatByDataSet(CommandType pCommandType, string pCommand, List<SqlParameter> pParamList)
        {
            DataSet dataSet = new DataSet();

            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["HSD"].ConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand(pCommand, conn);
                    // This allows 300 seconds, where the default would be 30.
                    cmd.CommandTimeout = 300;
                    if (pParamList != null) cmd.Parameters.AddRange(pParamList.ToArray());
                    if (pCommandType == CommandType.StoredProcedure)
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    else
                        cmd.CommandType = System.Data.CommandType.Text;
                    SqlDataAdapter sda = new SqlDataAdapter(cmd);
                    // Each result set the command returns becomes its own table in the DataSet, in
                    // order.
                    sda.Fill(dataSet);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return dataSet;
        }

        public static int ExecuteNonQury(CommandType pCommandType, string pCommand, List<SqlParameter> pParamList)
        {
            int result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["HSD"].ConnectionString))
                {
                    conn.Open();

                    SqlCommand cmd = new SqlCommand(pCommand, conn);
                    // Unlike the table and DataSet methods, this line needs a non-null pParamList.
                    cmd.Parameters.AddRange(pParamList.ToArray());

                    if (pCommandType == CommandType.StoredProcedure)
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    else
                        cmd.CommandType = System.Data.CommandType.Text;

                    cmd.CommandTimeout = 1000;
                    // This returns the rows affected by inserts, updates and deletes. It gives -1
                    // when no such count is reported, for example under SET NOCOUNT ON.
                    result = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }
    }
}
