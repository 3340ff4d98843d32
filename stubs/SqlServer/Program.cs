// Stand-in for SQL Server, for this project's tests and example only; not part of the library.
// It listens on 127.0.0.1 and speaks just enough of TDS 7.4, SQL Server's public wire protocol,
// for System.Data.SqlClient: login without encryption, SQL batches and sp_executesql calls. Every
// statement goes to one in-memory SQLite database that lives as long as the process, after the
// few rewrites of T-SQL that this project's SQL needs (see SqliteEngine).
//
// Usage: GalraZo.Stubs.SqlServer <port> [script.sql ...]   (the scripts run once, at start)
using System;
using System.Linq;
using System.Threading;

namespace GalraZo.Stubs.SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: GalraZo.Stubs.SqlServer <port> [script.sql ...]");
                Environment.Exit(2);
                return;
            }
            SqlServerStandIn.Start(port, args.Skip(1));
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
