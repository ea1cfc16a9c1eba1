using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DatabaseAccess.Tests
{
    /// <summary>
    /// Every test shares this server and its statement list, which is why parallel test runs are
    /// turned off for the assembly.
    /// </summary>
    public static class StandIn
    {
        public static readonly StandInServer Server = Start();

        private static StandInServer Start()
        {
            var dataSource = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["DBKSP3"].ConnectionString).DataSource;
            // The port is the part of the DBKSP3 data source after the comma, so "host,1433" gives
            // 1433. A data source without a comma throws here.
            var server = new StandInServer(int.Parse(dataSource.Split(',')[1]));
            server.Start();
            return server;
        }

        public static ReceivedStatement[] Take()
        {
            // The copy and the clear happen under one lock, so statements that arrive in between
            // are not lost.
            lock (Server.Statements)
            {
                var statements = Server.Statements.ToArray();
                Server.Statements.Clear();
                return statements;
            }
        }
    }
}
