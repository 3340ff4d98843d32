/*
 * Tests SqlDataAccess, obtained from GetInstance, against a SQL Server database that StandIn
 * prepares. The tests cover immediate calls, parameterized and plain writes queued with AddQuery,
 * and the static OnDataBaseConnected and OnDataBaseDisconnected events. The event tests reset the
 * private static _connected flag through reflection and remove their handlers in finally blocks,
 * so nothing leaks into later tests. Exit is exercised in its own class, and the assembly-level
 * orderer runs that class's collection after all the others.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalraZo.DataAccess;
using GalraZo.Definition;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Parameter = GalraZo.DataAccess.DataBaseHelper.DataBaseParameter;

[assembly: TestCollectionOrderer("GalraZo.Tests.ExitLastOrderer", "GalraZo.BackEnd.Tests")]

namespace GalraZo.Tests
{
    public class SqlDataAccessTests
    {
        /// <summary>
        /// Each test object takes the instance from GetInstance. The connected flag behind the
        /// events is static, so it is shared no matter which instance a test holds.
        /// </summary>
        private readonly SqlDataAccess _access = SqlDataAccess.GetInstance();

        private static IDataBaseParameter[] Product(string investorId, string productId)
        {
            return new IDataBaseParameter[] { new Parameter("@Investor", investorId), new Parameter("@Product", productId) };
        }

        /// <summary>
        /// Counts one investor's rows through Select. It serves as the polling condition while
        /// queued inserts are still arriving.
        /// </summary>
        private int Products(string investorId)
        {
            return _access.Select("SELECT * FROM TradeProduct WHERE InvestorId='" + investorId + "'").Cast<IDataRecordBase>().Count();
        }

        [Fact]
        public void ImmediateCallsAndQueuedParameterizedWrites()
        {
            StandIn.Empty("TradeProduct");
            _access.ExecuteNonQuery("INSERT INTO TradeProduct (InvestorId, ProductId) VALUES ('inv7', 'cu')");
            _access.ExecuteScalar("INSERT INTO TradeProduct (InvestorId, ProductId) VALUES (@Investor, @Product)", Product("inv7", "al"));
            _access.AddQuery("INSERT INTO TradeProduct (InvestorId, ProductId) VALUES (@Investor, @Product)", Product("inv7", "zn"));

            // The first two inserts run at once, but the queued zn insert may arrive later, so the
            // count is polled until all three rows are present.
            Assert.True(StandIn.Eventually(() => Products("inv7") == 3));
            // The statement uses only @Investor; the @Product parameter with an empty value is
            // passed along without being referenced. On failure this ExecuteScalar gives null, not
            // 0 as the SQLite access does.
            Assert.Equal(3, _access.ExecuteScalar("SELECT COUNT(*) FROM TradeProduct WHERE InvestorId=@Investor", Product("inv7", "")));
            IDataRecordBase[] rows = _access.ExecuteDataTable("SELECT ProductId FROM TradeProduct ORDER BY ProductId").Cast<IDataRecordBase>().ToArray();
            // With ORDER BY ProductId, the rows read back as al, cu, zn, and the same value can be
            // read by column name or by index 0.
            Assert.Equal(new object[] { "al", "cu", "zn" }, rows.Select(r => r["ProductId"]));
            Assert.Equal("al", rows[0][0]);
        }

        [Fact]
        public void QueuedPlainCommands_ReachTheDatabase_PastOneThatFails()
        {
            StandIn.Empty("TradeProduct");
            // The first queued command fails because its table does not exist. The test expects
            // the queue to move past it and still run the second insert.
            _access.AddQuery("INSERT INTO NoSuchTable VALUES (1)");
            _access.AddQuery("INSERT INTO TradeProduct (InvestorId, ProductId) VALUES ('inv9', 'cu')");

            Assert.True(StandIn.Eventually(() => Products("inv9") == 1));
        }

        [Fact]
        public void OnDataBaseConnected_IsRaisedByTheFirstCallThatSucceeds_AndAgainAfterAFailure()
        {
            StandIn.Empty();
            // Clears the static connected flag, so the first success in this test counts as a new
            // connection.
            typeof(SqlDataAccess).GetField("_connected", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            int raised = 0;
            EventHandler count = (sender, e) => raised++;
            SqlDataAccess.OnDataBaseConnected += count;
            try
            {
                _access.ExecuteDataTable("SELECT * FROM NoSuchTable");
                Assert.Equal(0, raised);
                // While not connected, the failure above raised nothing. Of the two successes that
                // follow, only the first raises the event, giving a count of 1.
                _access.ExecuteScalar("SELECT 1", null);
                _access.ExecuteDataTable("SELECT 1");
                Assert.Equal(1, raised);
                // raised again by the first success after a failure
                _access.ExecuteScalar("SELECT * FROM NoSuchTable", null);
                _access.ExecuteDataTable("SELECT 1");
                Assert.Equal(2, raised);
            }
            finally
            {
                // Removing the handler keeps the static event from counting calls made in later
                // tests.
                SqlDataAccess.OnDataBaseConnected -= count;
            }
        }

        [Fact]
        public void ARefusedQuery_GivesNullAndRaisesOnDataBaseDisconnected()
        {
            StandIn.Empty();
            int raised = 0;
            EventHandler count = (sender, e) => raised++;
            SqlDataAccess.OnDataBaseDisconnected += count;
            try
            {
                // ExecuteDataTable and ExecuteScalar each absorb the error, return null and raise
                // the disconnected event once, for a total of 2.
                Assert.Null(_access.ExecuteDataTable("SELECT * FROM NoSuchTable"));
                Assert.Null(_access.ExecuteScalar("SELECT * FROM NoSuchTable", null));
                Assert.Equal(2, raised);
                // Select throws the SqlException instead, and the count stays at 2.
                Assert.Throws<SqlException>(() => _access.Select("SELECT * FROM NoSuchTable"));
                Assert.Equal(2, raised);
            }
            finally
            {
                SqlDataAccess.OnDataBaseDisconnected -= count;
            }
        }
    }

    /// <summary>
    /// Exit stops SqlDataAccess's queue for good, so these run after every other test.
    /// </summary>
    public class SqlDataAccessExitTests
    {
        [Fact]
        public void Exit_FlushesQueuedParameterizedWrites_AndDisposeAfterItReturns()
        {
            StandIn.Empty("TradeProduct");
            SqlDataAccess access = SqlDataAccess.GetInstance();
            // Queues 200 parameterized inserts, each with a distinct product id p0 to p199.
            for (int i = 0; i < 200; i++)
                access.AddQuery("INSERT INTO TradeProduct (InvestorId, ProductId) VALUES (@Investor, @Product)",
                    new IDataBaseParameter[] { new Parameter("@Investor", "inv8"), new Parameter("@Product", "p" + i) });

            access.Exit();
            // Exit comes first; Dispose must then return within five seconds, with every queued
            // insert already written.
            Assert.True(Task.Run(access.Dispose).Wait(5000));

            // ExecuteScalar still works after Exit and Dispose, and it finds all 200 rows.
            Assert.Equal(200, access.ExecuteScalar("SELECT COUNT(*) FROM TradeProduct WHERE InvestorId='inv8'", null));
        }
    }

    /// <summary>
    /// Orders test collections so that the one holding SqlDataAccessExitTests runs last.
    /// </summary>
    public class ExitLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // Each collection gets key 1 if its display name ends with SqlDataAccessExitTests and
            // 0 otherwise. OrderBy is stable, so all other collections keep the order they came
            // in. ToList materializes the result once.
            return testCollections.OrderBy(c => c.DisplayName.EndsWith(nameof(SqlDataAccessExitTests)) ? 1 : 0).ToList();
        }
    }
}
