/*
 * Exercises SqLiteDataAccess against a local SQLite file, comparing immediate calls
 * (ExecuteNonQuery, ExecuteScalar, ExecuteDataTable, Select) with writes queued through AddQuery.
 * Each test gets a fresh access from OpenLocal, which makes sure the named table exists and is
 * empty. Queued writes are not awaited, so a test either calls Exit and Dispose to flush them or
 * polls with StandIn.Eventually. Exit and Dispose are each expected to return within five seconds,
 * whichever is called first.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalraZo.DataAccess;
using GalraZo.Definition;
using Xunit;
using Parameter = GalraZo.DataAccess.DataBaseHelper.DataBaseParameter;

namespace GalraZo.Tests
{
    public class SqLiteDataAccessTests
    {
        /// <summary>
        /// Returns an access whose table of the given name has the Name and Volume columns and no
        /// rows. The DELETE runs even when the table was already there, so counts in each test
        /// start from zero.
        /// </summary>
        private static SqLiteDataAccess OpenLocal(string table)
        {
            SqLiteDataAccess access = new SqLiteDataAccess("LocalDataBase");
            access.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + table + " (Name nvarchar(20), Volume INT)");
            access.ExecuteNonQuery("DELETE FROM " + table);
            return access;
        }

        private static IDataBaseParameter[] Row(string name, int volume)
        {
            return new IDataBaseParameter[] { new Parameter("@Name", name), new Parameter("@Volume", volume) };
        }

        [Fact]
        public void LocalFile_NamedBySetting_InProgramFolder_ReadsWritesAndFlushesQueueOnExit()
        {
            SqLiteDataAccess access = OpenLocal("Lots");
            access.ExecuteScalar("INSERT INTO Lots VALUES (@Name, @Volume)", Row("first", 1));
            for (int i = 0; i < 50; i++)
                access.AddQuery("INSERT INTO Lots VALUES (@Name, @Volume)", Row("queued", i));
            // Only the immediate insert is counted here, because the fifty queued inserts may not
            // have been written yet.
            Assert.Equal(1L, access.ExecuteScalar("SELECT COUNT(*) FROM Lots WHERE Name='first'", null));
            access.Exit();
            // Exit comes first; Dispose must then finish within five seconds, and afterwards all
            // 50 queued rows are expected in the table.
            Assert.True(Task.Run(access.Dispose).Wait(5000));

            // The database file is expected in the program's base directory, with a name ending in
            // local.db.
            Assert.Contains(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory), f => f.EndsWith("local.db"));
            Assert.Equal(50, access.ExecuteDataTable("SELECT * FROM Lots WHERE Name='queued'").Cast<IDataRecordBase>().Count());
            IDataCollectionBase rows = access.ExecuteDataTable("SELECT * FROM Lots WHERE Name='first'");
            IDataRecordBase row = rows.Cast<IDataRecordBase>().Single();
            Assert.Equal("first", row["Name"]);
            // Columns are readable by name or by index, and index 1 is Volume. The value is
            // converted so the check does not depend on which integer type is returned.
            Assert.Equal(1, Convert.ToInt32(row[1]));
        }

        [Fact]
        public void ExecuteScalar_OnAFailingCommandGivesZeroAndExecuteDataTableGivesNull()
        {
            SqLiteDataAccess access = OpenLocal("Lots");
            // On a failing command, ExecuteScalar gives 0 and ExecuteDataTable gives null instead
            // of throwing, while Select lets the exception through.
            Assert.Equal(0, access.ExecuteScalar("SELECT * FROM NoSuchTable", null));
            Assert.Null(access.ExecuteDataTable("SELECT * FROM NoSuchTable"));
            Assert.ThrowsAny<Exception>(() => access.Select("SELECT * FROM NoSuchTable"));
            access.Exit();
        }

        [Fact]
        public void QueuedWriteWithoutParameters_IsDropped_LaterWritesRun_AndExitAfterDisposeReturns()
        {
            SqLiteDataAccess access = OpenLocal("Lots");
            // This write has null parameters and is expected to be dropped without blocking the
            // queue. The parameterized insert queued after it still lands, and no 'none' row is
            // found once Dispose and Exit have returned.
            access.AddQuery("INSERT INTO Lots VALUES ('none', 0)", null);
            access.AddQuery("INSERT INTO Lots VALUES (@Name, @Volume)", Row("after", 1));

            Assert.True(StandIn.Eventually(() => Equals(1L, access.ExecuteScalar("SELECT COUNT(*) FROM Lots WHERE Name='after'", null))));
            Assert.True(Task.Run(access.Dispose).Wait(5000));
            Assert.True(Task.Run(access.Exit).Wait(5000));
            Assert.Empty(access.ExecuteDataTable("SELECT * FROM Lots WHERE Name='none'").Cast<IDataRecordBase>());
        }

        [Fact]
        public void SqliteDataCollection_IndexesRowsAndEveryLoopWalksEveryRow()
        {
            SqLiteDataAccess access = OpenLocal("Lots");
            access.ExecuteNonQuery("INSERT INTO Lots VALUES ('a', 1)");
            access.ExecuteNonQuery("INSERT INTO Lots VALUES ('b', 2)");
            // The cast shows that Select returns a SqliteDataCollection, which offers an integer
            // row indexer.
            SqliteDataCollection rows = (SqliteDataCollection)access.Select("SELECT * FROM Lots ORDER BY Name");
            access.Exit();

            // The table declares Name but the lookup uses name, so column names match
            // case-insensitively. ORDER BY Name puts b at index 1.
            Assert.Equal("b", rows[1]["name"]);
            Assert.Equal(2, rows.Cast<IDataRecordBase>().Count());
            // A second count over the same collection checks that it can be walked again after a
            // full pass.
            Assert.Equal(2, rows.Cast<IDataRecordBase>().Count());
            // A nested walk over the same collection gives 2 x 2 = 4. This only works if each
            // enumeration starts from the first row and does not share one cursor.
            Assert.Equal(4, rows.Cast<IDataRecordBase>().SelectMany(row => rows.Cast<IDataRecordBase>()).Count());
        }
    }
}
