/*
 * Queues SQL commands from callers and runs them on two background workers, one for parameterized
 * commands and one for plain ones. It also offers immediate calls through DBFacade. A single
 * instance comes from GetInstance, and its ThreadProc starts both loops. Every database call here,
 * queued or immediate, takes _sqllockobj, so they run one at a time, and queue access goes through
 * _lockObj. Exit sets the shared _exit flag, waits for both workers to signal, then runs what is
 * left in the parameterized queue. ExecuteScalar and ExecuteDataTable keep _connected up to date,
 * raising OnDataBaseConnected on the first success after a failure and OnDataBaseDisconnected on
 * each failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using GalraZo.Definition;
using GalraZo.Utilities;

namespace GalraZo.DataAccess
{
    public class SqlDataAccess : IDataAccess, IThreadWorkItem, IDisposable
    {
        /// <summary>
        /// Static connection state, set by both ExecuteScalar and ExecuteDataTable, so a success or
        /// failure in one is seen by the other.
        /// </summary>
        private static bool _connected;
        /// <summary>
        /// Stop flag shared by both worker loops and the AddQuery methods; once it is true, new
        /// queries are dropped.
        /// </summary>
        private static bool _exit;
        /// <summary>
        /// Set only at the end of Exit; after that, Unload, Exit and Dispose return at once.
        /// </summary>
        private static bool _isExited;
        private static SqlDataAccess _instrance;

        /// <summary>
        /// Guards creation in GetInstance so two threads cannot each build an instance and each add
        /// a work item to the pool.
        /// </summary>
        private static readonly object _initlockObj = new object();

        /// <summary>
        /// Parameterized commands waiting for ExecuteParameterProc; Exit also runs whatever is left
        /// here.
        /// </summary>
        private readonly Queue<WorkItem> _queueParameterItems = new Queue<WorkItem>();
        /// <summary>
        /// Plain commands waiting for ExecuteProc; Exit does not run what is left here.
        /// </summary>
        private readonly Queue<WorkItem> _queueItems = new Queue<WorkItem>();
        /// <summary>
        /// Guards both queues and the reads and writes of _exit in the loops and in Exit.
        /// </summary>
        private readonly object _lockObj = new object();
        /// <summary>
        /// Serializes the database calls made through DBFacade by the workers and the immediate
        /// methods.
        /// </summary>
        private readonly object _sqllockobj = new object();
        /// <summary>
        /// Signaled by ExecuteParameterProc when it stops; Exit and Dispose wait on it.
        /// </summary>
        private readonly AutoResetEvent _exitEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent _exitProcEvent = new AutoResetEvent(false);
        /// <summary>
        /// Domains whose unload or process exit triggers Unload.
        /// </summary>
        private readonly List<AppDomain> _domainList = new List<AppDomain>();

        public static event EventHandler OnDataBaseConnected = null;
        public static event EventHandler OnDataBaseDisconnected = null;

        /// <summary>
        /// Construction hands this object to the thread pool, whose ThreadProc runs the
        /// parameterized queue worker and starts the plain-command one.
        /// </summary>
        protected SqlDataAccess()
        {
            ThreadPoolManager.GetInstance().AddWorkItem(this);
        }

        /// <summary>
        /// Creates the instance lazily under _initlockObj, so the first call is also the one that
        /// queues it on the thread pool.
        /// </summary>
        public static SqlDataAccess GetInstance()
        {
            lock (_initlockObj)
            {
                if (_instrance == null)
                {
                    _instrance = new SqlDataAccess();
                }
            }
            return _instrance;
        }
        /// <summary>
        /// Returns -1 without calling the database when there are no parameters, 0 if the call
        /// throws (after logging it), and otherwise what DBFacade returns; for example, a null or
        /// empty array gives -1.
        /// </summary>
        private static object ExecuteParameterQuery(string sql, SqlParameter[] parameters)
        {
            if (parameters == null || parameters.Count() == 0)
                return -1;
            object rValue = 0;
            try
            {
                rValue = DBFacade.GetInstance().ExecuteScalar(sql, parameters);
            }
            catch (Exception err)
            {
                LogHelper.GetInstance().DealException(err);
            }
            return rValue;
        }
        private void DomainDomainUnload(object sender, EventArgs e)
        {
            Unload();
        }
        /// <summary>
        /// Loop of the parameterized worker: it polls the queue every 5 ms while it is empty, takes
        /// one item under _lockObj, then runs it under _sqllockobj so it does not overlap immediate
        /// calls.
        /// </summary>
        private void ExecuteParameterProc()
        {
            // If Exit has already set the flag, signal at once so that Exit's wait can finish.
            if (_exit)
            {
                _exitEvent.Set();//设置事件执行, 等待退出
                return;
            }
            _exit = false;
            WorkItem item;
            DateTime lastCheckTime = DateTime.Now;
            while (true)
            {
                lock (_lockObj)
                {
                    // Checked under the same lock Exit uses to set the flag; after the break,
                    // _exitEvent is signaled.
                    if (_exit)
                    {
                        break;
                    }
                }
                DateTime nowTime = DateTime.Now;
                TimeSpan ts = nowTime - lastCheckTime;
                if (ts.TotalSeconds >= 2.0)
                {
                    lastCheckTime = DateTime.Now;
                }
                lock (_lockObj)
                {
                    // The sleep happens while _lockObj is held, so an AddQuery call on an empty
                    // queue can wait up to 5 ms.
                    if (_queueParameterItems.Count() == 0)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    item = _queueParameterItems.Dequeue();
                }
                lock (_sqllockobj)
                {
                    //将参数类型转换为sql参数类型
                    SqlParameter[] sqlParameters = Transfers(item.Parameters);
                    // A queued item with no parameters gets -1 here and never reaches the
                    // database; the result is not passed back to whoever queued it.
                    object rValue = ExecuteParameterQuery(item.SqlCommand, sqlParameters);

                }
            }
            _exitEvent.Set();
        }
        /// <summary>
        /// Worker for the plain-command queue, on a thread that ThreadProc starts. It signals
        /// _exitProcEvent when it stops.
        /// </summary>
        private void ExecuteProc()
        {
            if (_exit)
            {
                _exitProcEvent.Set();//设置事件执行, 等待退出
                return;
            }
            _exit = false;
            WorkItem item;
            DateTime lastCheckTime = DateTime.Now;
            while (true)
            {
                lock (_lockObj)
                {
                    if (_exit)
                    {
                        break;
                    }
                }
                DateTime nowTime = DateTime.Now;
                TimeSpan ts = nowTime - lastCheckTime;
                if (ts.TotalSeconds >= 2.0)
                {
                    lastCheckTime = DateTime.Now;
                }
                // Same 5 ms polling as the parameterized loop, but over _queueItems.
                lock (_lockObj)
                {
                    if (_queueItems.Count() == 0)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    item = _queueItems.Dequeue();
                }
                lock (_sqllockobj)
                {
                    // Through the immediate ExecuteNonQuery, which logs a failing command, so the
                    // loop goes on.
                    ExecuteNonQuery(item.SqlCommand);

                }
            }
            _exitProcEvent.Set();
        }
        /// <summary>
        /// 将参数类型转换为规定的Sql参数类型
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static SqlParameter[] Transfers(IDataBaseParameter[] parameters)
        {
            if (parameters == null)
                return null;
            SqlParameter[] sqlParameters = new SqlParameter[parameters.Count()];
            int i = 0;
            foreach (var parameter in parameters)
            {
                //使用从定义出来的参数和值初始化,构造函数,将参数转换为Sql的参数类型
                SqlParameter sqlParameter = new SqlParameter(parameter.ParameterName, parameter.ParameterValue);
                sqlParameters[i] = sqlParameter;
                i++;
            }
            return sqlParameters;
        }
        /// <summary>
        /// Subscribes to both DomainUnload and ProcessExit, so whichever fires first runs Unload;
        /// once Exit has finished, later calls return at once.
        /// </summary>
        public void AddDomain(AppDomain domain)
        {
            domain.DomainUnload += DomainDomainUnload;
            domain.ProcessExit += DomainDomainUnload;
            _domainList.Add(domain);
        }
        public void Unload()
        {
            if (_isExited)
                return;
            Exit();//退出数据库
            LogHelper.GetInstance().ExceptionLogger.Info("程序域退出。");
        }
        /// <summary>
        /// Dropped silently once _exit is set; otherwise queued for the parameterized worker, with
        /// the parameters kept as given and converted only when the item runs.
        /// </summary>
        public void AddQuery(string sqlCommand, IDataBaseParameter[] parameters)
        {
            if (_exit)
                return;

            var item = new WorkItem
            {
                SqlCommand = sqlCommand,
                Parameters = parameters
            };
            lock (_lockObj)
            {
                _queueParameterItems.Enqueue(item);
            }
        }
        /// <summary>
        /// Queued with null parameters for the plain worker, which runs it through ExecuteNonQuery.
        /// </summary>
        public void AddQuery(string sqlCommand)
        {
            if (_exit)
                return;

            var item = new WorkItem
            {
                SqlCommand = sqlCommand,
                Parameters = null
            };
            lock (_lockObj)
            {
                _queueItems.Enqueue(item);
            }
        }
        /// <summary>
        /// Runs at once on the caller's thread under _sqllockobj; any exception is logged, clears
        /// _connected and raises OnDataBaseDisconnected, and the caller gets null, the same as for
        /// a null result.
        /// </summary>
        public object ExecuteScalar(string sqlcommand, IDataBaseParameter[] parameters)
        {
            object rValue = null;
            lock (_sqllockobj)
            {
                try
                {
                    SqlParameter[] sqlParameters = Transfers(parameters);
                    rValue = DBFacade.GetInstance().ExecuteScalar(sqlcommand, sqlParameters);
                    // The first successful call after start, or after a failure, raises
                    // OnDataBaseConnected.
                    if (!_connected)
                    {
                        _connected = true;
                        if (OnDataBaseConnected != null) OnDataBaseConnected.Invoke(this, null);
                    }
                    if (rValue == null)
                        return null;
                }
                catch (Exception ex)
                {
                    LogHelper.GetInstance().ExceptionLogger.Info(ex.Message);
                    _connected = false;
                    if (OnDataBaseDisconnected != null) OnDataBaseDisconnected.Invoke(this, null);
                    return null;
                }
            }
            return rValue;
        }
        /// <summary>
        /// Failures are only logged; this method neither changes _connected nor raises either
        /// event.
        /// </summary>
        public void ExecuteNonQuery(string sqlcommand)
        {
            lock (_sqllockobj)
            {
                try
                {
                    DBFacade.GetInstance().ExecuteNonQuery(sqlcommand);
                }
                catch (Exception ex)
                {
                    LogHelper.GetInstance().ExceptionLogger.Info(ex.Message);
                }
            }
        }

        /// <summary>
        /// Works like ExecuteScalar, but fills a table named "test" and wraps it in
        /// SqlDataCollection; it returns null on failure or when no table comes back.
        /// </summary>
        public IDataCollectionBase ExecuteDataTable(string sqlcommand)
        {
            DataTable dataTable = null;
            //没有任何参数
            SqlDataCollection data;
            lock (_sqllockobj)
            {
                try
                {
                    dataTable = DBFacade.GetInstance().GetTable(sqlcommand, "test");
                    if (!_connected)
                    {
                        _connected = true;
                        if (OnDataBaseConnected != null) OnDataBaseConnected.Invoke(this, null);
                    }
                    if (dataTable == null)
                        return null;
                }
                catch (Exception ex)
                {
                    LogHelper.GetInstance().ExceptionLogger.Info(ex.Message);
                    _connected = false;
                    if (OnDataBaseDisconnected != null) OnDataBaseDisconnected.Invoke(this, null);
                    return null;
                }
            }
            data = new SqlDataCollection(dataTable);
            return data;
        }

        /// <summary>
        /// Has no try/catch, so a DBFacade exception reaches the caller and _connected is left as
        /// it was; a null table is still wrapped.
        /// </summary>
        public IDataCollectionBase Select(string sqlCommand)
        {
            DataTable dataTable = null;
            lock (_sqllockobj)
            {
                dataTable = DBFacade.GetInstance().GetTable(sqlCommand, "");
            }
            //数据类型改为自定义。
            var data = new SqlDataCollection(dataTable);
            return data;
        }

        /// <summary>
        /// Sets the flag under _lockObj, waits for both worker signals, then runs the items left in
        /// the parameterized queue directly, leaving the plain queue as it is; any exception is
        /// logged rather than thrown.
        /// </summary>
        public void Exit()
        {
            try
            {
                if (_isExited)
                    return;
                lock (_lockObj)
                {
                    _exit = true;
                }
                // Blocks until both workers have stopped; this returns only if they have run or
                // are running.
                WaitHandle.WaitAll(new WaitHandle[] { _exitEvent, _exitProcEvent });
                lock (_lockObj)
                {
                    // Enumerates without dequeuing, so the items stay in the queue after they run.
                    foreach (WorkItem sqlCommandItem in _queueParameterItems)
                    {
                        SqlParameter[] parameters = Transfers(sqlCommandItem.Parameters);
                        ExecuteParameterQuery(sqlCommandItem.SqlCommand, parameters);
                    }
                }
                lock (_lockObj)
                {
                    _isExited = true;
                }
                LogHelper.GetInstance().ExceptionLogger.Info("SqLiteDataAccess Is Exited.");
            }
            catch (Exception err)
            {
                LogHelper.GetInstance().ExceptionLogger.Info(err.Message, err);
            }
        }


        public Completed QueryCompleted { get; set; }
        public event Completed OnCompleted;

        /// <summary>
        /// Runs on the pool thread: the plain worker gets its own background thread, and this call
        /// then stays in the parameterized loop until exit.
        /// </summary>
        public void ThreadProc(object state)
        {
            Thread plainWorker = new Thread(ExecuteProc);
            plainWorker.IsBackground = true;
            plainWorker.Start();
            ExecuteParameterProc();
        }

        /// <summary>
        /// Sets the flag without _lockObj and waits for the worker, but does not drain the queue as
        /// Exit does. After Exit it returns at once; it passes the worker's signal on to a later
        /// Exit.
        /// </summary>
        public void Dispose()
        {
            if (_isExited)
                return;
            _exit = true;
            _exitEvent.WaitOne();
            _exitEvent.Set();
        }
    }
}
