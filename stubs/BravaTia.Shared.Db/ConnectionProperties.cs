// Replacement for the maker's BravaTia.Shared.Db library: the values a connection string is built from.
namespace BravaTia.Shared.Db.ConnectionString
{
    public class ConnectionProperties
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public int MaxPoolSize { get; set; }
        public int MinPoolSize { get; set; }
        public int ConnectionLifetime { get; set; }
        public bool Encrypt { get; set; }
        public bool TrustServerCertificate { get; set; }
    }
}
