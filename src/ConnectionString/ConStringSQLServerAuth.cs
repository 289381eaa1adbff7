/*
 * Builds SQL Server connection strings for SQL login through the shared helper, and tests one by
 * opening and closing a System.Data.SqlClient connection. Problems are shown in message boxes
 * instead of being thrown. A failed build returns null and a failed test returns false, so Program
 * only checks the returned value.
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
    /// Create a connection string and checks the validity of the credentials to MS SQL with authentication parameters
    /// </summary>
    public class ConStringSQLServerAuth : BaseConnectionString
    {
        /// <summary>
        /// Create a connection string based on the given parameters
        /// </summary>
        /// <param name="connectionProperties">server, database, username and password</param>
        /// <returns>The connection string if successfully created</returns>
        public override ustring CreateConnectionString(ConnectionProperties connectionProperties)
        {
            try
            {
                // The helper's null result becomes an exception so that it is handled by the same
                // catch as a thrown build error. In both cases the caller gets null.
                return ConnectionStringHelper.BuildConnectionString(connectionProperties, true, DatabaseTypes.MsSqlAuthentication, Log.Logger) ?? throw new Exception("Failed to create connection string");
            }
            catch (Exception)
            {
                MessageBox.ErrorQuery(20, 8, "Error", "Please fill All the parameters", "Ok");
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
                // Unlike the MySQL helpers, this catch takes every exception type. Argument errors
                // from the SqlConnection constructor and SqlException login or network errors both
                // show their own message here.
                try
                {
                    sqlConnection = new SqlConnection(connectionString);
                    sqlConnection.Open();
                    isConnected = true;
                }
                catch (Exception ex)
                {
                    MessageBox.ErrorQuery(20, 20, "MSSqlAuth Connection failed", $"Test connection with provided parameters failed. Reason: {ex.Message}", "Ok");
                }
                finally
                {
                    sqlConnection?.Close();
                }
                // The success path returns from inside the try. The outer catch falls through to
                // the final return, where isConnected is still false.
                return isConnected;
            }
            catch (Exception)
            {
                // This handler shows a fixed missing-parameters text rather than the exception's
                // message.
                MessageBox.ErrorQuery(20, 8, "MSSqlAuth Connection failed", "Connection failed, Reason: missing connection parameters", "Ok");
            }
            return isConnected;
        }
    }
}
