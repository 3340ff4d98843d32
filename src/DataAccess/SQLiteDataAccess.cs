/*
 * Gives SQLite access in two ways. Writes passed to AddQuery go into a FIFO queue and run later on
 * the worker loop (ThreadProc calls ExecuteProc). ExecuteScalar runs at once on the shared
 * _connection, and ExecuteDataTable, ExecuteNonQuery and Select each open their own connection.
 * Work on the shared connection is guarded by _loackExecuteParameterQuery, and the connection is
 * opened and closed around each statement. Exit sets _exit, waits for the worker to signal
 * _exitEvent, runs the items left in the queue, then closes and disposes the connection. AddDomain
 * links this shutdown to app domain unload.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using GalraZo.Definition;
using GalraZo.Utilities;

namespace GalraZo.DataAccess
{
    //SQLite数据库的数据访问类
    public class SqLiteDataAccess : IDataAccess, IThreadWorkItem, IDisposable
    {
        /// <summary>
        /// Shared connection used only by ExecuteParameterQuery and ExecuteScalarParameterQuery,
        /// and closed and disposed by Exit; the other query methods build their own from
        /// _connectionstring.
        /// </summary>
        private SQLiteConnection _connection;

        //数据访问工作项的队列
        private readonly Queue<WorkItem> _queueItems = new Queue<WorkItem>();

        //退出标志
        private bool _exit;

        //对象锁
        private readonly object _lockObj = new object();
        /// <summary>
        /// Set by ExecuteProc when its loop ends, or at once if _exit was already set, and waited
        /// on by Exit and Dispose; as an AutoResetEvent each Set releases a single wait.
        /// </summary>
        private readonly AutoResetEvent _exitEvent = new AutoResetEvent(false);
        private string _connectionstring = "";
        /// <summary>
        /// Serialises use of _connection, so the worker and ExecuteScalar callers never interleave
        /// their Open, execute and Close steps.
        /// </summary>
        private readonly object _loackExecuteParameterQuery = new object();
        private SqLiteDataAccess _instrance;
        /// <summary>
        /// Set at the end of Exit; after that, Exit, Unload and Dispose return at once.
        /// </summary>
        private bool _isExited;

        private readonly List<AppDomain> _domainList = new List<AppDomain>();
        private int _reference;

        public SqLiteDataAccess(string connectionstring)
        {

            // A backslash is appended when missing, so the base directory can be joined directly
            // to the configured file path.
            var serverDironment = AppDomain.CurrentDomain.BaseDirectory;

            if (serverDironment.Substring(serverDironment.Length - 1, 1) != "\\")
            {
                serverDironment += "\\";
            }

            // The argument is a key into appSettings, not the connection string itself.
            _connectionstring = ConfigurationSettings.AppSettings[connectionstring];

            // The base directory goes in after the first '=', so the data source must be the first
            // key: "Data Source=db\\a.db" with base "C:\\app\\" gives "Data Source=
            // C:\\app\\db\\a.db". With no '=', IndexOf gives -1, so left is empty and the whole
            // value becomes right.
            var charIndex = _connectionstring.IndexOf('=');
            var left = _connectionstring.Substring(0, charIndex + 1);
            var right = _connectionstring.Substring(charIndex + 1, _connectionstring.Length - charIndex - 1);

            right = right.Trim();
            _connectionstring = left + " " + serverDironment + right;

            _connection = new SQLiteConnection(_connectionstring);

            // Hands this object to ThreadPoolManager as an IThreadWorkItem; ThreadProc is the
            // entry point that runs the queue loop.
            ThreadPoolManager.GetInstance().AddWorkItem(this);
        }

        public event Completed OnCompleted;

        /// <summary>
        /// Returns -1 without running anything when parameters is null or empty, so queued SQL must
        /// carry parameters. Returns 0 when the statement throws, after the SQL text is logged and
        /// the connection closed. Otherwise it returns the affected row count.
        /// </summary>
        private int ExecuteParameterQuery(string sql, DbParameter[] parameters)
        {
            lock (_loackExecuteParameterQuery)
            {
                if (parameters == null || parameters.Count() == 0) return -1;

                int r = 0;

                try
                {
                    _connection.Open();

                    using (var cmd = new SQLiteCommand(_connection))
                    {
                        cmd.CommandText = sql;

                        cmd.Parameters.AddRange(parameters);

                        r = cmd.ExecuteNonQuery();
                    }

                    _connection.Close();
                }
                catch (Exception)
                {
                    LogHelper.GetInstance().ExceptionLogger.Info("SQLite Exception " + sql);
                    _connection.Close();
                }
                return r;
            }
        }

        /// <summary>
        /// Unlike ExecuteParameterQuery, null parameters are allowed and the SQL still runs.
        /// Returns a boxed 0 when an exception is logged; otherwise it returns ExecuteScalar's
        /// result, which can be null when no row comes back.
        /// </summary>
        private object ExecuteScalarParameterQuery(string sql, DbParameter[] parameters)
        {
            lock (_loackExecuteParameterQuery)
            {
                object r = 0;

                try
                {
                    _connection.Open();

                    using (var cmd = new SQLiteCommand(_connection))
                    {
                        cmd.CommandText = sql;

                        if (parameters != null)
                            cmd.Parameters.AddRange(parameters);

                        r = cmd.ExecuteScalar();
                    }

                    _connection.Close();
                }
                catch (Exception ex)
                {
                    LogHelper.GetInstance().DealException(ex);
                    _connection.Close();
                }
                return r;
            }
        }

        public void ThreadProc(object state)
        {
            ExecuteProc();
        }

        private void ExecuteProc()
        {
            // If _exit is already set when the worker starts, it only signals, so a waiting Exit
            // is released.
            if (_exit)
            {
                _exitEvent.Set();
            }
            else
            {
                _exit = false;
                while (true)
                {
                    lock (_lockObj)
                    {
                        if (_exit)
                        {
                            break;
                        }
                    }

                    WorkItem work;

                    lock (_lockObj)
                    {
                        // With an empty queue the loop sleeps 5 ms and continues, which returns it
                        // to the _exit check.
                        if (_queueItems.Count() == 0)
                        {
                            Thread.Sleep(5);
                            continue;
                        }
                        work = _queueItems.Dequeue();
                    }
                    // The item runs outside _lockObj, so AddQuery can keep enqueueing while the
                    // statement executes.
                    SQLiteParameter[] parameters = Transfers(work.Parameters);
                    ExecuteParameterQuery(work.SqlCommand, parameters);
                }
                // Reached only through the break, after Exit or Dispose set _exit; this releases
                // their WaitOne.
                _exitEvent.Set();
            }
        }

        private void DomainDomainUnload(object sender, EventArgs e)
        {
            Unload();
        }

        public void AddDomain(AppDomain domain)
        {
            // When the domain unloads, Unload runs, and it calls Exit unless Exit has already
            // finished.
            domain.DomainUnload += DomainDomainUnload;
            _domainList.Add(domain);
        }

        public void Unload()
        {
            if (_isExited) return;

            LogHelper.GetInstance().ExceptionLogger.Info("程序域退出。");

            Exit();
        }


        public void AddQuery(string sqlCommand, IDataBaseParameter[] parameters)
        {
            // Once _exit is set, new items are dropped without notice.
            if (_exit)
                return;

            WorkItem work = new WorkItem
            {
                SqlCommand = sqlCommand,
                Parameters = parameters
            };

            lock (_lockObj)
            {
                _queueItems.Enqueue(work);
            }
        }

        /// <summary>
        /// Builds one SQLiteParameter per entry, keeping the same order and names. A null array
        /// stays null, and ExecuteParameterQuery then drops the item.
        /// </summary>
        private static SQLiteParameter[] Transfers(IDataBaseParameter[] parameters)
        {
            if (parameters == null)
                return null;
            SQLiteParameter[] contexts = new SQLiteParameter[parameters.Count()];

            int index = 0;

            foreach (var dataBaseParameter in parameters)
            {
                SQLiteParameter sqLiteParameter = new SQLiteParameter(dataBaseParameter.ParameterName, dataBaseParameter.ParameterValue);
                contexts[index] = sqLiteParameter;
                index++;
            }
            return contexts;
        }

        public void Exit()
        {
            // The order matters. The worker is stopped first so only this thread reads the queue,
            // then the leftover items run in FIFO order, and only then is the shared connection
            // closed and disposed.
            if (_isExited) return;

            lock (_lockObj)
            {
                _exit = true;
            }

            // Blocks until ExecuteProc sets the event at the end of its loop.
            _exitEvent.WaitOne();

            lock (_lockObj)
            {
                foreach (var item in _queueItems)
                {
                    SQLiteParameter[] parameters = Transfers(item.Parameters);
                    ExecuteParameterQuery(item.SqlCommand, parameters);
                }

                _connection.Close();
                _connection.Dispose();
            }

            lock (_lockObj)
            {
                _isExited = true;
            }

            LogHelper.GetInstance().ExceptionLogger.Info("SqLiteDataAccess Is Exited.");
        }

        /// <summary>
        ///     执行Sql命令并返回<IDataCollectionBase>集合对象
        /// </summary>
        /// <param name="sqlCommand">Sql命令</param>
        /// <returns><IDataCollectionBase> </returns>
        public IDataCollectionBase ExecuteDataTable(string sqlCommand)
        {
            try
            {
                // Uses its own connection, independent of _connection and its lock. On any
                // exception it logs and returns null.
                using (var connection = new SQLiteConnection(_connectionstring))
                {
                    connection.Open();

                    using (var cmd = new SQLiteCommand(sqlCommand, connection))
                    {
                        var rdr = cmd.ExecuteReader();
                        // SqliteDataCollection reads every row from the reader in its constructor,
                        // before the using blocks end.
                        var sqlDataCollection = new SqliteDataCollection(rdr);
                        return sqlDataCollection;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.GetInstance().DealException(ex);
                return null;
            }
        }

        /// <summary>
        ///     执行Sql命令
        /// </summary>
        /// <param name="sqlCommand">Sql命令</param>
        public void ExecuteNonQuery(string sqlCommand)
        {
            try
            {
                using (var connection = new SQLiteConnection(_connectionstring))
                {
                    connection.Open();

                    using (var cmd = new SQLiteCommand(sqlCommand, connection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.GetInstance().DealException(ex);
            }
        }

        /// <summary>
        ///     执行Sql命令并返回第一行的第一列
        /// </summary>
        /// <param name="sqlcommand">Sql命令</param>
        /// <param name="parameters"></param>
        /// <returns>object</returns>
        public object ExecuteScalar(string sqlcommand, IDataBaseParameter[] parameters)
        {
            SQLiteParameter[] contexts = null;

            // With null parameters, contexts stays null and the SQL runs without parameters.
            if (parameters != null)
                contexts = Transfers(parameters);

            return ExecuteScalarParameterQuery(sqlcommand, contexts);
        }

        /// <summary>
        ///     执行Sql命令返回数据集合对象
        /// </summary>
        /// <param name="sqlCommand">Sql命令</param>
        /// <returns>IDataCollectionBase</returns>
        public IDataCollectionBase Select(string sqlCommand)
        {
            // Has no try/catch, so unlike ExecuteDataTable any exception reaches the caller.
            using (var connection = new SQLiteConnection(_connectionstring))
            {
                connection.Open();

                using (var cmd = new SQLiteCommand(sqlCommand, connection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        var dataCollection = new SqliteDataCollection(rdr);
                        return dataCollection;
                    }
                }
            }
        }

        public Completed QueryCompleted { get; set; }

        /// <summary>
        /// Only stops the worker and waits for it. Queued items are not run here and the connection
        /// is not disposed here. After Exit it returns at once; it passes the worker's signal on
        /// to a later Exit.
        /// </summary>
        public void Dispose()
        {
            if (_isExited) return;
            _exit = true;
            _exitEvent.WaitOne();
            _exitEvent.Set();
        }
    }
}
