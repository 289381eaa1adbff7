// Replacement for the maker's BravaTia.Shared.Db library: builds connection strings with the drivers' own builders.
using System;
using System.Data.SqlClient;
using System.Text;
using BravaTia.Shared.Db.Enums;
using MySqlConnector;
using Serilog;

namespace BravaTia.Shared.Db.ConnectionString
{
    public static class ConnectionStringHelper
    {
        /// <summary>
        /// Builds the connection string for the type. With encodePassword the password is stored as
        /// Base64 of its UTF-8 bytes, as written to temp.dat; without it the string can be opened.
        /// A value left 0 keeps the driver's default. Returns null when a required value is missing.
        /// </summary>
        public static string BuildConnectionString(ConnectionProperties properties, bool encodePassword, DatabaseTypes type, ILogger logger)
        {
            if (properties == null || string.IsNullOrEmpty(properties.Server) || string.IsNullOrEmpty(properties.Database))
            {
                logger.Error("Connection string for {DbType} not built: server and database are required.", type);
                return null;
            }
            var password = encodePassword && properties.Password != null
                ? Convert.ToBase64String(Encoding.UTF8.GetBytes(properties.Password))
                : properties.Password;

            switch (type)
            {
                case DatabaseTypes.MySql:
                case DatabaseTypes.MariaDB:
                    var mySql = new MySqlConnectionStringBuilder
                    {
                        Server = properties.Server,
                        Database = properties.Database,
                        SslMode = properties.Encrypt ? MySqlSslMode.Required : MySqlSslMode.None
                    };
                    if (properties.UserId != null) mySql.UserID = properties.UserId;
                    if (password != null) mySql.Password = password;
                    if (properties.Port != 0) mySql.Port = (uint)properties.Port;
                    if (properties.MaxPoolSize != 0) mySql.MaximumPoolSize = (uint)properties.MaxPoolSize;
                    if (properties.MinPoolSize != 0) mySql.MinimumPoolSize = (uint)properties.MinPoolSize;
                    if (properties.ConnectionLifetime != 0) mySql.ConnectionLifeTime = (uint)properties.ConnectionLifetime;
                    return mySql.ConnectionString;
                case DatabaseTypes.MsSqlAuthentication:
                case DatabaseTypes.MsSqlWindowsAuthentication:
                    var sql = new SqlConnectionStringBuilder
                    {
                        DataSource = properties.Port != 0 ? $"{properties.Server},{properties.Port}" : properties.Server,
                        InitialCatalog = properties.Database,
                        Encrypt = properties.Encrypt,
                        TrustServerCertificate = properties.TrustServerCertificate
                    };
                    if (type == DatabaseTypes.MsSqlWindowsAuthentication)
                    {
                        sql.IntegratedSecurity = true;
                    }
                    else
                    {
                        if (properties.UserId != null) sql.UserID = properties.UserId;
                        if (password != null) sql.Password = password;
                    }
                    if (properties.MaxPoolSize != 0) sql.MaxPoolSize = properties.MaxPoolSize;
                    if (properties.MinPoolSize != 0) sql.MinPoolSize = properties.MinPoolSize;
                    if (properties.ConnectionLifetime != 0) sql.LoadBalanceTimeout = properties.ConnectionLifetime;
                    return sql.ConnectionString;
                default:
                    logger.Error("Connection string not built: unknown database type {DbType}.", type);
                    return null;
            }
        }
    }
}
