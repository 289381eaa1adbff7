/*
 * Builds SQL Server connection strings for Windows login through the shared helper, and tests one
 * by opening a System.Data.SqlClient connection. Errors are shown to the user in message boxes.
 * Building then yields null and testing yields false, and nothing is rethrown to Program.
 */
using BravaTia.Shared.Db.ConnectionString;
using BravaTia.Shared.Db.Enums;
using NStack;
using Serilog;
using System;
using System.Data.SqlClient;
using Terminal.Gui;

namespace DbConfigurationTool.ConnectionString
{
    /// <summary>
    /// Create a connection string and checks the validity of the credentials to MS SQL with windows authentication parameters
    /// </summary>
    public class ConStringSQLWinAuth : BaseConnectionString
    {
        /// <summary>
        /// Create a connection string based on the given parameters
        /// </summary>
        /// <param name="connectionProperties">server and database</param>
        /// <returns>The connection string if successfully created</returns>
        public override ustring CreateConnectionString(ConnectionProperties connectionProperties)
        {
            try
            {
                // A null from the helper is converted to an exception, so the catch below handles
                // both cases in one place.
                return ConnectionStringHelper.BuildConnectionString(connectionProperties, true, DatabaseTypes.MsSqlWindowsAuthentication, Log.Logger) ?? throw new Exception("Failed to create connection string");
            }
            catch (Exception ex)
            {
                // Unlike the other helpers, this shows the exception's own text. For example, a
                // null build result displays "Failed to create connection string".
                MessageBox.ErrorQuery(20, 20, "Error", ex.Message, "Ok");
                return null;
            }
        }
        /// <summary>
        /// Check connection with a created connection string
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns>if successfully connect</returns>
        public override bool CheckConnection(string connectionString)
        {
            bool isConnected = false;
            try
            {
                CheckConnectionStringExist(connectionString);
                // open connection to the server
                SqlConnection sqlConnection = null;
                // Every exception from constructing or opening the connection is reported with its
                // message and leaves isConnected false.
                try
                {
                    sqlConnection = new SqlConnection(connectionString);
                    sqlConnection.Open();
                    isConnected = true;
                }
                catch (Exception ex)
                {
                    MessageBox.ErrorQuery(20, 20, "MSSqlWinAuth Connection failed", $"Connection failed, Reason: {ex.Message}", "Ok");
                }
                finally
                {
                    sqlConnection?.Close();
                }
            }
            catch (Exception)
            {
                MessageBox.ErrorQuery(20, 12, "MSSqlWinAuth Connection failed", "Connection failed, Reason: missing connection parameters", "Ok");
            }
            // This is true only if Open completed. Each caught failure has already shown its own
            // box.
            return isConnected;
        }
    }
}
