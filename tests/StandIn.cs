using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GalraZo.DataAccess;
using GalraZo.Stubs.SqlServer;

namespace GalraZo.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in once, in process, at the address of the SqlConnectionString
    /// setting, with the library's schema; and what the database tests share.
    /// </summary>
    internal static class StandIn
    {
        private static readonly Lazy<bool> Started = new Lazy<bool>(() =>
        {
            SqlConnectionStringBuilder setting = new SqlConnectionStringBuilder(ConfigurationSettings.AppSettings["SqlConnectionString"]);
            int port = int.Parse(setting.DataSource.Split(',')[1]);
            SqlServerStandIn.Start(port, new[] { Path.Combine(AppContext.BaseDirectory, "DataAccess", "schema.sql") });
            return true;
        });

        public static string Today
        {
            get { return DateTime.Now.ToString("yyyyMMdd"); }
        }

        public static string DaysAgo(int days)
        {
            return DateTime.Now.AddDays(-days).ToString("yyyyMMdd");
        }

        /// <summary>Starts the stand-in if need be, and empties the given tables.</summary>
        public static void Empty(params string[] tables)
        {
            bool started = Started.Value;
            foreach (string table in tables)
                SqlDataAccess.GetInstance().ExecuteNonQuery("DELETE FROM " + table);
        }

        /// <summary>Waits up to five seconds for a queued write to show.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(5))
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
