/*
 * Builds MySQL connection strings through the shared helper with the MySql type, and tests a
 * string by opening and closing a MySqlConnector connection. Failures are reported to the user in
 * message boxes rather than thrown. CreateConnectionString then returns null, and CheckConnection
 * returns false.
 */
using MySqlConnector;
using BravaTia.Shared.Db.ConnectionString;
using BravaTia.Shared.Db.Enums;
using NStack;
using Serilog;
using System;
using Terminal.Gui;

namespace DbConfigurationTool.ConnectionString
{
    /// <summary>
    /// Create a connection string and checks the validity of the credentials to MySQL
    /// </summary>
    public class ConStringMySQL : BaseConnectionString
    {
        /// <summary>
        /// Create a connection string based on the given parameters
        /// </summary>
        /// <param name="connectionProperties">server, port, database etc.</param>
        /// <returns>The connection string if successfully created</returns>
        public override ustring CreateConnectionString(ConnectionProperties connectionProperties)
        {
            try
            {
                // Throwing on a null result sends both a missing string and a helper exception
                // into the same catch, which asks the user to fill in all parameters.
                return ConnectionStringHelper.BuildConnectionString(connectionProperties, true, DatabaseTypes.MySql, Log.Logger) ?? throw new Exception("Failed to create connection string");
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
                MySqlConnection connection = null;
                // Only MySqlException is handled at this level, and its message is shown as the
                // reason. For example, a wrong password shows the server's rejection text.
                try
                {
                    connection = new MySqlConnection(connectionString);
                    connection.Open();
                    // This is set only after Open succeeds, so every failure path leaves the
                    // result false.
                    isConnected = true;
                }
                catch (MySqlException ex)
                {
                    MessageBox.ErrorQuery(20, 20, "MySQL Connection failed", $"Test connection with provided parameters failed. Reason: {ex.Message}", "Ok");
                }
                finally
                {
                    connection?.Close();
                }
            }
            catch (Exception)
            {
                // Exceptions other than MySqlException end up here with a fixed message about
                // missing parameters, whatever their actual cause.
                MessageBox.ErrorQuery(20, 8, "MySQL Connection failed", "Connection failed, Reason: missing connection parameters", "Ok");
            }
            return isConnected;
        }
    }
}
