// Replacement for the maker's BravaTia.Shared.Db library: the database types DbConfigurationTool offers.
namespace BravaTia.Shared.Db.Enums
{
    public enum DatabaseTypes
    {
        MsSqlAuthentication,
        MsSqlWindowsAuthentication,
        MySql,
        MariaDB
    }
}
