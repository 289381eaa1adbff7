/*
 * Builds MariaDB connection strings through the shared helper and tests them by opening a
 * MySqlConnector connection. Neither method throws to its caller. Building returns null after
 * showing a box, and testing returns false after showing the reason, so callers only see the
 * outcome.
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
    /// Create a connection string and checks the validity of the credentials to MariaDB
    /// </summary>
    public class ConStringMariaDB : BaseConnectionString
    {
        public override ustring CreateConnectionString(ConnectionProperties connectionProperties)
        {
            try
            {
                // A null result is turned into an exception, so a null and a thrown failure both
                // reach the same catch, which shows a box and returns null.
                return ConnectionStringHelper.BuildConnectionString(connectionProperties, true, DatabaseTypes.MariaDB, Log.Logger) ?? throw new Exception("Failed to create connection string");
            }
            catch (Exception)
            {
                MessageBox.ErrorQuery(20, 12, "Error", "Please fill All the parameters", "Ok");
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
                // A MySqlException, such as a refused login or an unreachable server, shows the
                // driver's message here. Any other exception, for example one from the constructor
                // on a malformed string, goes to the outer catch.
                try
                {
                    connection = new MySqlConnection(connectionString);
                    connection.Open();
                    isConnected = true;
                }
                catch (MySqlException ex)
                {
                    MessageBox.ErrorQuery(20, 20, "MariaDB Connection failed", "MariaDB Connection failed. Reason: " + ex.Message, "Ok");
                }
                finally
                {
                    // The null-conditional close covers the case where the constructor threw
                    // before the variable was assigned.
                    connection?.Close();
                }
            }
            catch (Exception)
            {
                MessageBox.ErrorQuery(20, 8, "MariaDB Connection failed", "Connection failed, Reason: missing connection parameters", "Ok");
            }
            // This is true only when Open returned without throwing.
            return isConnected;
        }
    }
}
