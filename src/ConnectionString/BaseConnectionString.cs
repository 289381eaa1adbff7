/*
 * Shared contract for the per-database helpers that build a connection string from entered
 * properties and test it by opening a connection. Program keeps one subclass per database type and
 * calls CreateConnectionString and CheckConnection on it, and each subclass runs the static
 * empty-string check before it opens a connection.
 */
using NStack;
using BravaTia.Shared.Db.ConnectionString;
using Terminal.Gui;

namespace DbConfigurationTool.ConnectionString
{
    /// <summary>
    /// Base class for creating connection string for each DB type
    /// </summary>
    public abstract class BaseConnectionString
    {
        /// <summary>
        /// Checks if any connection string has been created
        /// </summary>
        /// <param name="conStr"></param>
        public static void CheckConnectionStringExist(ustring conStr)
        {
            // check if a connection string exists
            if (string.IsNullOrEmpty(conStr.ToString()))
            {
                // This only shows a box and neither throws nor returns a result, so the caller
                // goes on to open the connection once the user closes it.
                MessageBox.ErrorQuery(25, 8, "Error", "Connection string cannot be empty", "Ok");
            }
        }
        /// <summary>
        /// Create a connection string with given params according DB type
        /// </summary>
        /// <param name="connectionProperties"></param>
        /// <returns>The connection string if successfully created</returns>
        public abstract ustring CreateConnectionString(ConnectionProperties connectionProperties);
        /// <summary>
        /// Check connection with a created connection string
        /// </summary>
        /// <param name="connectionString"> DB connection string</param>
        /// <returns>If successfully connect</returns>
        public abstract bool CheckConnection(string connectionString);
    }
}
