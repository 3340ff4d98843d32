/*
 * Moves the trading program's data between objects and SQL tables through one IDataAccess
 * instance: contracts, commission and margin rates, accounts and users, orders, positions and
 * trades. Callers get the single helper from GetInstance, whose constructor fetches the
 * SqlDataAccess instance that every method below uses. Inserts and updates pass named
 * DataBaseParameter arrays to ExecuteScalar, or to AddQuery for the two today-trade writes. Reads
 * and deletes build their SQL text with string arguments passed through EscapeSql, then copy the
 * returned records column by column into new objects. Some position-trade writes and deletes also
 * call TradingData so its position details follow the TPositionTrades table. The nested
 * DataBaseParameter turns each parameter name and value into length-prefixed byte buffers.
 */
namespace GalraZo.DataAccess
{
    using System;
    using System.Text;

    using GalraZo.CTPInterop;
    using GalraZo.Definition;
    using GalraZo.Definition.Interface;
    using GalraZo.Utilities;
    using GalraZo.Business;
    using System.Collections.Generic;

    /// <summary>数据库辅助类
    /// </summary>
    public class DataBaseHelper
    {
        /// <summary>
        /// Public, static and writable, so a single assignment changes it for every caller in the
        /// process; it starts as false and no constructor or method of this class resets it.
        /// </summary>
        public static bool IsLocalDataBase = false; //是否为本地数据，用于回测

        /// <summary>
        /// 实例对象
        /// </summary>
        private static DataBaseHelper _instrance;

        /// <summary>DataAccess接口
        /// </summary>
        private readonly GalraZo.Definition.IDataAccess _dataAccess;

        /// <summary>单例初始化锁
        /// </summary>
        private static readonly object InitlockObj = new object();
        
        /// <summary>
        /// Set once in the constructor to a bracketed name; in T-SQL the square brackets quote an
        /// identifier, which lets a reserved word such as ORDER be used as a table name.
        /// </summary>
        private string _orderTable;

        // 默认构造函数
        protected DataBaseHelper()
        {
            this._orderTable = "[order]";
            // Every query and command below goes through this one IDataAccess object, fetched once
            // when the single helper is built; the field is readonly, so it cannot be replaced
            // after construction.
            this._dataAccess = SqlDataAccess.GetInstance();
        }

        /// <summary>以单例方式 获取DataBaseHelper的对象的实例
        /// </summary>
        /// <returns>返回DataAccess接口</returns>
        public static DataBaseHelper GetInstance()
        {
            // The lock is taken on every call, even after the instance exists, so two threads that
            // call GetInstance at the same moment cannot each build a helper and end up holding
            // different _dataAccess references.
            lock (InitlockObj)
            {
                if (_instrance == null)
                {
                    // Built only on the first call; the constructor is protected, so code outside
                    // this class and its subclasses has to go through GetInstance to get a helper.
                    _instrance = new DataBaseHelper();
                }
            }

            // Never null on return: either an earlier call or this one assigned _instrance inside
            // the lock, and if the constructor throws, the exception leaves GetInstance before
            // this line is reached.
            return _instrance;
        }

        /// <summary>转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value stays inside the '...' literal that the query
            // methods wrap around it: a'b becomes a''b and the clause reads InvestorID='a''b'. A
            // null input returns null, and string.Format writes a null argument as empty text, so
            // a null id is compared with '' rather than causing an exception.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>插入合约到数据库
        /// </summary>
        /// <param name="instrument">
        /// 要插入的合约
        /// </param>
        public void InsertContract(CThostFtdcInstrumentField instrument)
        {
            // Inserts one TContract row whose 27 columns all come from the instrument; the values
            // travel as named parameters instead of being written into the SQL text, so this
            // method does not pass them through EscapeSql. The column list, the VALUES
            // placeholders and the parameter names below must stay aligned with each other.
            string sql =
                "INSERT INTO [TContract](InstrumentID, ExchangeID, InstrumentName, ProductID, ProductClass, DeliveryYear, DeliveryMonth, MaxMarketOrderVolume, MinMarketOrderVolume, MaxLimitOrderVolume, MinLimitOrderVolume,  VolumeMultiple, PriceTick, CreateDate, OpenDate, ExpireDate, StartDelivDate, EndDelivDate, InstLifePhase, IsTrading, PositionType, PositionDateType, UnderlyingInstrID, StrikePrice, OptionsType, UnderlyingMultiple, CombinationType) VALUES "
                + " (@InstrumentID, @ExchangeID, @InstrumentName, @ProductID, @ProductClass, @DeliveryYear, @DeliveryMonth, @MaxMarketOrderVolume, @MinMarketOrderVolume, @MaxLimitOrderVolume, @MinLimitOrderVolume,  @VolumeMultiple, @PriceTick, @CreateDate, @OpenDate, @ExpireDate, @StartDelivDate, @EndDelivDate, @InstLifePhase, @IsTrading, @PositionType, @PositionDateType, @UnderlyingInstrID, @StrikePrice, @OptionsType, @UnderlyingMultiple, @CombinationType)";
            // Enum fields are cast to int so they select the int constructor of DataBaseParameter
            // and are stored as numbers; GetContract reverses each of them with a cast through
            // byte. IsTrading is written as 1 or 0, and GetContract reads back true only for
            // exactly 1.
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@InstrumentID", instrument.InstrumentID),
                                          new DataBaseParameter(
                                              "@ExchangeID", instrument.ExchangeID),
                                          new DataBaseParameter(
                                              "@InstrumentName", instrument.InstrumentName),
                                          new DataBaseParameter(
                                              "@ProductID", instrument.ProductID),
                                          new DataBaseParameter(
                                              "@ProductClass", (int)instrument.ProductClass),
                                          new DataBaseParameter(
                                              "@DeliveryYear", instrument.DeliveryYear),
                                          new DataBaseParameter(
                                              "@DeliveryMonth", instrument.DeliveryMonth),
                                          new DataBaseParameter(
                                              "@MaxMarketOrderVolume", instrument.MaxMarketOrderVolume),
                                          new DataBaseParameter(
                                              "@MinMarketOrderVolume", instrument.MinMarketOrderVolume),
                                          new DataBaseParameter(
                                              "@MaxLimitOrderVolume", instrument.MaxLimitOrderVolume),
                                          new DataBaseParameter(
                                              "@MinLimitOrderVolume", instrument.MinLimitOrderVolume),
                                          new DataBaseParameter(
                                              "@VolumeMultiple", instrument.VolumeMultiple),
                                          new DataBaseParameter(
                                              "@PriceTick", instrument.PriceTick),
                                          new DataBaseParameter(
                                              "@CreateDate", instrument.CreateDate),
                                          new DataBaseParameter(
                                              "@OpenDate", instrument.OpenDate),
                                          new DataBaseParameter(
                                              "@ExpireDate", instrument.ExpireDate),
                                          new DataBaseParameter(
                                              "@StartDelivDate", instrument.StartDelivDate),
                                          new DataBaseParameter(
                                              "@EndDelivDate", instrument.EndDelivDate),
                                          new DataBaseParameter(
                                              "@InstLifePhase", (int)instrument.InstLifePhase),
                                          new DataBaseParameter(
                                              "@IsTrading", instrument.IsTrading == true ? 1 : 0),
                                          new DataBaseParameter(
                                              "@PositionType", (int)instrument.PositionType),
                                          new DataBaseParameter(
                                              "@PositionDateType", (int)instrument.PositionDateType),
                                          new DataBaseParameter(
                                              "@UnderlyingInstrID", instrument.UnderlyingInstrID),
                                          new DataBaseParameter(
                                              "@StrikePrice", instrument.StrikePrice),
                                          new DataBaseParameter(
                                              "@OptionsType", (int)instrument.OptionsType),
                                          new DataBaseParameter(
                                              "@UnderlyingMultiple", instrument.UnderlyingMultiple),
                                          new DataBaseParameter(
                                              "@CombinationType", (int)instrument.CombinationType)
                                      };
            // ExecuteScalar runs the insert and its returned value is discarded; any exception it
            // raises, for example on a duplicate key, is not caught here and reaches the caller.
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

        /// <summary>删除合约
        /// </summary>
        public void DeleteContract()
        {
            // There is no WHERE clause, so every TContract row is removed; string.Format with no
            // arguments returns the text unchanged.
            string sql = string.Format("Delete [TContract]");
            _dataAccess.ExecuteNonQuery(sql);
        }

        /// <summary>查询手续费
        /// </summary>
        /// <param name="InvestorID"></param>
        /// <param name="BrokerID"></param>
        /// <returns></returns>
        public List<CThostFtdcInstrumentCommissionRateField> QueryCommission(
            string investorId,string brokerId)
        {
            // The list starts empty and stays empty when no AccountCommission row matches, so
            // callers always receive a list and never null.
            List<CThostFtdcInstrumentCommissionRateField> commList =
                new List<CThostFtdcInstrumentCommissionRateField>();

            // Both ids are embedded as quoted literals after EscapeSql rather than passed as
            // parameters; with brokerId x'y the clause becomes BrokerID='x''y'.
            string sql =
                string.Format(
                    "select * from [AccountCommission] where InvestorID='{0}' and BrokerID='{1}'",EscapeSql(investorId),EscapeSql(brokerId));
            IDataCollectionBase dataBase =
                _dataAccess.ExecuteDataTable(sql);

            // One commission object is built per matching row, in whatever order the database
            // returns the rows, since the query has no ORDER BY.
            foreach (IDataRecordBase d in dataBase)
            {
                CThostFtdcInstrumentCommissionRateField comm =new CThostFtdcInstrumentCommissionRateField();
                // InvestorID and BrokerID are copied from the arguments rather than read from the
                // row, because the WHERE clause already fixed them.
                comm.InvestorID = investorId;
                comm.BrokerID = brokerId;
                comm.InstrumentID = Convert.ToString(d["InstrumentID"]);
                comm.OpenRatioByMoney = Convert.ToDouble(d["OpenRatioByMoney"]);
                comm.OpenRatioByVolume = Convert.ToDouble(d["OpenRatioByVolume"]);
                comm.CloseRatioByMoney = Convert.ToDouble(d["CloseRatioByMoney"]);
                comm.CloseRatioByVolume = Convert.ToDouble(d["CloseRatioByVolume"]);
                comm.CloseTodayRatioByMoney = Convert.ToDouble(d["CloseTodayRatioByMoney"]);
                comm.CloseTodayRatioByVolume = Convert.ToDouble(d["CloseTodayRatioByVolume"]);

                commList.Add(comm);
            }

            return commList;
        }

        /// <summary>查询手续费
        /// </summary>
        /// <param name="InvestorID"></param>
        /// <param name="BrokerID"></param>
        /// <param name="InstrumentID"></param>
        /// <returns></returns>
        public CThostFtdcInstrumentCommissionRateField QueryCommission(
            string investorId, string brokerId, string InstrumentID)
        {
            // Created before the query and returned even when nothing matches; then only its
            // default values are present and InstrumentID is never filled in, so an empty result
            // cannot be told from a found row by a null check.
            CThostFtdcInstrumentCommissionRateField result=new CThostFtdcInstrumentCommissionRateField();

            // Adds InstrumentID to the two-id filter of the list overload, so only the rows for
            // one instrument can come back.
            string sql =
                 string.Format(
                     "select * from [AccountCommission] where InvestorID='{0}' and BrokerID='{1}' and InstrumentID='{2}'", EscapeSql(investorId), EscapeSql(brokerId), EscapeSql(InstrumentID));
            IDataCollectionBase dataBase =
                _dataAccess.ExecuteDataTable(sql);

            // If several rows match, each pass overwrites the fields of the same object and the
            // last row read is the one returned.
            foreach (IDataRecordBase d in dataBase)
            {
                result.InvestorID = investorId;
                result.BrokerID = brokerId;
                result.InstrumentID = Convert.ToString(d["InstrumentID"]);
                result.OpenRatioByMoney = Convert.ToDouble(d["OpenRatioByMoney"]);
                result.OpenRatioByVolume = Convert.ToDouble(d["OpenRatioByVolume"]);
                result.CloseRatioByMoney = Convert.ToDouble(d["CloseRatioByMoney"]);
                result.CloseRatioByVolume = Convert.ToDouble(d["CloseRatioByVolume"]);
                result.CloseTodayRatioByMoney = Convert.ToDouble(d["CloseTodayRatioByMoney"]);
                result.CloseTodayRatioByVolume = Convert.ToDouble(d["CloseTodayRatioByVolume"]);
            }

            return result;
        }

        /// <summary>获取所有合约
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Contract> GetContract()
        {
            // Keyed by InstrumentID; the indexer assignment at the end of the loop lets a repeated
            // id replace the earlier entry instead of throwing as Dictionary.Add would.
            Dictionary<string, Contract> dicResult = new Dictionary<string, Contract>();

            // Reads the whole TContract table with no filter, so the dictionary holds every stored
            // contract.
            string sql = string.Format(
                     "select * from [TContract]");
            IDataCollectionBase dataBase = _dataAccess.ExecuteDataTable(sql);
            foreach (IDataRecordBase d in dataBase)
            {
                // The instrument id is passed to the Contract constructor; the dictionary key is
                // later taken from item.InstrumentID.
                Contract item = new Contract(Convert.ToString(d["InstrumentID"]));
                item.ExchangeID = Convert.ToString(d["ExchangeID"]);
                item.InstrumentName = Convert.ToString(d["InstrumentName"]);
                item.ProductID = Convert.ToString(d["ProductID"]);
                // The stored int is narrowed to byte before the enum cast; in the default
                // unchecked context a value above 255 keeps only its low eight bits, so 300 would
                // become 44. The other enum columns below use the same two-step cast.
                item.ProductClass = (ProductClassType)(byte)Convert.ToInt32(d["ProductClass"]);
                item.DeliveryYear = Convert.ToInt32(d["DeliveryYear"]);
                item.DeliveryMonth = Convert.ToInt32(d["DeliveryMonth"]);
                item.MaxMarketOrderVolume = Convert.ToInt32(d["MaxMarketOrderVolume"]);
                item.MinMarketOrderVolume = Convert.ToInt32(d["MinMarketOrderVolume"]);
                item.MaxLimitOrderVolume = Convert.ToInt32(d["MaxLimitOrderVolume"]);
                item.MinLimitOrderVolume = Convert.ToInt32(d["MinLimitOrderVolume"]);
                item.VolumeMultiple = Convert.ToInt32(d["VolumeMultiple"]);
                item.PriceTick = Convert.ToDouble(d["PriceTick"]);
                // Dates are kept as the strings stored in the table; Convert.ToString turns a
                // DBNull value into an empty string rather than null.
                item.CreateDate = Convert.ToString(d["CreateDate"]);
                item.OpenDate = Convert.ToString(d["OpenDate"]);
                item.ExpireDate = Convert.ToString(d["ExpireDate"]);
                item.StartDelivDate = Convert.ToString(d["StartDelivDate"]);
                item.EndDelivDate = Convert.ToString(d["EndDelivDate"]);
                item.InstLifePhase = (InstLifePhaseType)(byte)Convert.ToInt32(d["InstLifePhase"]);
                // Only a stored value of exactly 1 gives true; 0 or any other number gives false,
                // which mirrors the 1/0 mapping used by InsertContract.
                item.IsTrading = Convert.ToInt32(d["IsTrading"]) == 1 ? true : false;
                item.PositionType = (PositionType)(byte)Convert.ToInt32(d["PositionType"]);
                item.PositionDateType = (PositionDateType)(byte)Convert.ToInt32(d["PositionDateType"]);
                item.UnderlyingInstrID = Convert.ToString(d["UnderlyingInstrID"]);
                item.StrikePrice = Convert.ToDouble(d["StrikePrice"]);
                item.OptionsType = (OptionsTypeType)(byte)Convert.ToInt32(d["OptionsType"]);
                item.UnderlyingMultiple = Convert.ToDouble(d["UnderlyingMultiple"]);
                item.CombinationType = (CombinationTypeType)(byte)Convert.ToInt32(d["CombinationType"]);

                dicResult[item.InstrumentID] = item;
            }

            return dicResult;
        }

        /// <summary>更新手续费
        /// </summary>
        /// <param name="comm"></param>
        public void UpdateCommission(CThostFtdcInstrumentCommissionRateField comm)
        {
            // Rewrites the six rate columns of the row identified by InvestorID, BrokerID and
            // InstrumentID; when no such row exists nothing is changed and no row is added, so a
            // new rate has to go through InsertCommission instead.
            string sql =
                "UPDATE [AccountCommission] SET OpenRatioByMoney=@OpenRatioByMoney, OpenRatioByVolume=@OpenRatioByVolume, CloseRatioByMoney=@CloseRatioByMoney, CloseRatioByVolume=@CloseRatioByVolume, CloseTodayRatioByMoney=@CloseTodayRatioByMoney, CloseTodayRatioByVolume=@CloseTodayRatioByVolume where InvestorID=@InvestorID and BrokerID=@BrokerID and InstrumentID=@InstrumentID";
            // The key parameters come first in this array although the SQL names them last; each
            // parameter carries its own name, such as @InvestorID.
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@InvestorID", comm.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", comm.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", comm.InstrumentID),
                                          new DataBaseParameter(
                                              "@OpenRatioByMoney", comm.OpenRatioByMoney),                                         
                                          new DataBaseParameter(
                                              "@OpenRatioByVolume", comm.OpenRatioByVolume),
                                          new DataBaseParameter(
                                              "@CloseRatioByMoney", comm.CloseRatioByMoney),
                                          new DataBaseParameter(
                                              "@CloseRatioByVolume", comm.CloseRatioByVolume),
                                          new DataBaseParameter(
                                              "@CloseTodayRatioByMoney", comm.CloseTodayRatioByMoney),
                                          new DataBaseParameter(
                                              "@CloseTodayRatioByVolume", comm.CloseTodayRatioByVolume)
                                      };
            // The update also goes through ExecuteScalar and its returned value is discarded, so
            // the caller cannot learn here how many rows changed.
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

        /// <summary>插入手续费
        /// </summary>
        /// <param name="comm"></param>
        public void InsertCommission(CThostFtdcInstrumentCommissionRateField comm)
        {
            // Writes a new AccountCommission row with the same nine values that UpdateCommission
            // uses; the key columns are stored as data instead of being matched, so whether a
            // second row for an existing key is accepted depends on the table's own constraints.
            string sql =
                "INSERT INTO [AccountCommission](InvestorID, BrokerID, InstrumentID, OpenRatioByMoney, OpenRatioByVolume, CloseRatioByMoney, CloseRatioByVolume, CloseTodayRatioByMoney, CloseTodayRatioByVolume) VALUES "
                + " (@InvestorID, @BrokerID, @InstrumentID, @OpenRatioByMoney, @OpenRatioByVolume, @CloseRatioByMoney, @CloseRatioByVolume, @CloseTodayRatioByMoney, @CloseTodayRatioByVolume)";
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@InvestorID", comm.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", comm.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", comm.InstrumentID),
                                          new DataBaseParameter(
                                              "@OpenRatioByMoney", comm.OpenRatioByMoney),                                         
                                          new DataBaseParameter(
                                              "@OpenRatioByVolume", comm.OpenRatioByVolume),
                                          new DataBaseParameter(
                                              "@CloseRatioByMoney", comm.CloseRatioByMoney),
                                          new DataBaseParameter(
                                              "@CloseRatioByVolume", comm.CloseRatioByVolume),
                                          new DataBaseParameter(
                                              "@CloseTodayRatioByMoney", comm.CloseTodayRatioByMoney),
                                          new DataBaseParameter(
                                              "@CloseTodayRatioByVolume", comm.CloseTodayRatioByVolume)
                                      };
            // Same ExecuteScalar path as the other inserts; no exception is caught here.
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

        /// <summary>查询保证金
        /// </summary>
        /// <param name="InvestorID"></param>
        /// <param name="BrokerID"></param>
        /// <returns></returns>
        public List<CThostFtdcInstrumentMarginRateField> QueryMargin(
            string investorId, string brokerId)
        {
            // An instrument can appear more than once in the result, once for each HedgeFlag
            // stored for it, since HedgeFlag is part of the row key that UpdateMargin matches on.
            List<CThostFtdcInstrumentMarginRateField> marginList =
                new List<CThostFtdcInstrumentMarginRateField>();

            // Filters only by investor and broker; the ids are escaped and quoted as in
            // QueryCommission.
            string sql =
                 string.Format(
                     "select * from [AccountMargin] where InvestorID='{0}' and BrokerID='{1}'", EscapeSql(investorId), EscapeSql(brokerId));
            IDataCollectionBase dataBase =
                _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase d in dataBase)
            {
                CThostFtdcInstrumentMarginRateField margin = new CThostFtdcInstrumentMarginRateField();
                margin.InvestorID = investorId;
                margin.BrokerID = brokerId;
                margin.InstrumentID = Convert.ToString(d["InstrumentID"]);
                // HedgeFlag is stored as the enum's number and narrowed through byte on the way
                // back, matching the (int) cast InsertMargin applies when writing it.
                margin.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(d["HedgeFlag"]);
                margin.LongMarginRatioByMoney = Convert.ToDouble(d["LongMarginRatioByMoney"]);
                margin.LongMarginRatioByVolume = Convert.ToDouble(d["LongMarginRatioByVolume"]);
                margin.ShortMarginRatioByMoney = Convert.ToDouble(d["ShortMarginRatioByMoney"]);
                margin.ShortMarginRatioByVolume = Convert.ToDouble(d["ShortMarginRatioByVolume"]);
           
                marginList.Add(margin);
            }

            return marginList;
        }

        /// <summary>查询保证金
        /// </summary>
        /// <param name="InvestorID"></param>
        /// <param name="BrokerID"></param>
        /// <returns></returns>
        public CThostFtdcInstrumentMarginRateField QueryMargin(
            string investorId, string brokerId,string InstrumentID,HedgeFlagType HedgeFlag)
        {
            // Returned even when no row matches, then holding only default values.
            CThostFtdcInstrumentMarginRateField result = new CThostFtdcInstrumentMarginRateField();

            // HedgeFlag is written as its integer value inside quotes, so a flag whose value is n
            // produces HedgeFlag='n' even though the value is a number.
            string sql =
                 string.Format(
                     "select * from [AccountMargin] where InvestorID='{0}' and BrokerID='{1}' and InstrumentID='{2}' and HedgeFlag='{3}'", EscapeSql(investorId), EscapeSql(brokerId), EscapeSql(InstrumentID), (int)HedgeFlag);
            IDataCollectionBase dataBase =
                _dataAccess.ExecuteDataTable(sql);

            // Several matches overwrite the same object, so the last row read is returned.
            foreach (IDataRecordBase d in dataBase)
            {
                result.InvestorID = investorId;
                result.BrokerID = brokerId;
                result.InstrumentID = Convert.ToString(d["InstrumentID"]);
                result.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(d["HedgeFlag"]);
                result.LongMarginRatioByMoney = Convert.ToDouble(d["LongMarginRatioByMoney"]);
                result.LongMarginRatioByVolume = Convert.ToDouble(d["LongMarginRatioByVolume"]);
                result.ShortMarginRatioByMoney = Convert.ToDouble(d["ShortMarginRatioByMoney"]);
                result.ShortMarginRatioByVolume = Convert.ToDouble(d["ShortMarginRatioByVolume"]);
            }

            return result;
        }

        /// <summary>更新保证金
        /// </summary>
        /// <param name="margin"></param>
        public void UpdateMargin(CThostFtdcInstrumentMarginRateField margin)
        {
            // Matches on InvestorID, BrokerID, InstrumentID and HedgeFlag and rewrites only the
            // four ratio columns; a missing row is not created.
            string sql =
                "UPDATE [AccountMargin] SET LongMarginRatioByMoney=@LongMarginRatioByMoney, LongMarginRatioByVolume=@LongMarginRatioByVolume, ShortMarginRatioByMoney=@ShortMarginRatioByMoney, ShortMarginRatioByVolume=@ShortMarginRatioByVolume where InvestorID=@InvestorID and BrokerID=@BrokerID and InstrumentID=@InstrumentID and HedgeFlag=@HedgeFlag";
            // The trailing comma after the last element is allowed in a C# array initializer and
            // adds no element, so the array holds eight parameters.
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@InvestorID", margin.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", margin.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", margin.InstrumentID),
                                          new DataBaseParameter(
                                              "@HedgeFlag", (int)margin.HedgeFlag),
                                          new DataBaseParameter(
                                              "@LongMarginRatioByMoney", margin.LongMarginRatioByMoney),
                                          new DataBaseParameter(
                                              "@LongMarginRatioByVolume", margin.LongMarginRatioByVolume),
                                          new DataBaseParameter(
                                              "@ShortMarginRatioByMoney", margin.ShortMarginRatioByMoney),
                                          new DataBaseParameter(
                                              "@ShortMarginRatioByVolume", margin.ShortMarginRatioByVolume),
                                      };
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

        /// <summary>插入保证金
        /// </summary>
        /// <param name="margin"></param>
        public void InsertMargin(CThostFtdcInstrumentMarginRateField margin)
        {
            // Places the same eight values as UpdateMargin into a new row; HedgeFlag is stored as
            // its int value, which QueryMargin later narrows back through byte.
            string sql =
                "INSERT INTO [AccountMargin](InvestorID, BrokerID, InstrumentID, HedgeFlag, LongMarginRatioByMoney, LongMarginRatioByVolume, ShortMarginRatioByMoney, ShortMarginRatioByVolume) VALUES "
                + " (@InvestorID, @BrokerID, @InstrumentID, @HedgeFlag, @LongMarginRatioByMoney, @LongMarginRatioByVolume, @ShortMarginRatioByMoney, @ShortMarginRatioByVolume)";
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@InvestorID", margin.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", margin.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", margin.InstrumentID),
                                          new DataBaseParameter(
                                              "@HedgeFlag", (int)margin.HedgeFlag),
                                          new DataBaseParameter(
                                              "@LongMarginRatioByMoney", margin.LongMarginRatioByMoney),
                                          new DataBaseParameter(
                                              "@LongMarginRatioByVolume", margin.LongMarginRatioByVolume),
                                          new DataBaseParameter(
                                              "@ShortMarginRatioByMoney", margin.ShortMarginRatioByMoney),
                                          new DataBaseParameter(
                                              "@ShortMarginRatioByVolume", margin.ShortMarginRatioByVolume),
                                      };
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

    /// <summary>根据用户id查询对应账户
        /// </summary>
        /// <param name="userId">用户号</param>
        /// <param name="brokerId">经纪公司代码</param>
        /// <returns>账户信息</returns>
        public Account QueryAccount(string userId, string brokerId)
        {
            // The Account is created before the query and returned even when no summary row
            // exists; then AccoutId, BrokerId and PreBalance keep their default values.
            Account account = new Account();
            // Looks up LastAccountSummaries by ClientID alone; brokerId takes no part in the
            // filter and is only copied onto the result.
            string sql = string.Format(
                "select * from LastAccountSummaries where ClientID='{0}'",
                EscapeSql(userId));
            IDataCollectionBase dataBase = _dataAccess.ExecuteDataTable(sql);
            // With several summary rows, each pass overwrites the same three fields, so the last
            // row read sets PreBalance.
            foreach (IDataRecordBase d in dataBase)
            {
                account.AccoutId = userId;
                account.BrokerId = brokerId;
                account.PreBalance = Convert.ToDouble(d["BalanceCF"]);
            }

            return account;
        }

        /// <summary>查询用户
        /// </summary>
        /// <returns></returns>
        public List<User> QueryUser()
        {
            // Builds one User per Accounts row with no filter, and each user triggers its own
            // LastAccountSummaries lookup, so n accounts cost n + 1 queries.
            List<User> ulist = new List<User>();

            string sql =
                string.Format(
                    "select * from Accounts");
            IDataCollectionBase dataBase =
                _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase d in dataBase)
            {
                User user = new User();
                user.ClientType = Convert.ToInt32(d["ClientType"]);
                // ClientType 0 keeps ClientID as the InvestorId and leaves UserID empty; any other
                // value takes InvestorId from ParentClientID and UserID from ClientID. A row with
                // ClientType 1, ClientID u1 and ParentClientID i1 therefore yields InvestorId i1
                // and UserID u1.
                if (user.ClientType == 0)
                {
                    user.InvestorId = Convert.ToString(d["ClientID"]);
                    user.UserID = "";
                }
                else
                {
                    user.InvestorId = Convert.ToString(d["ParentClientID"]);
                    user.UserID = Convert.ToString(d["ClientID"]);
                }

                user.UserName = Convert.ToString(d["ClientName"]);
                // Password and InvesPwd are both filled from the same ClientPW column.
                user.Password = Convert.ToString(d["ClientPW"]);
                user.InvesPwd = Convert.ToString(d["ClientPW"]);
                // The broker id is read from the column BroketID, the same column name the
                // two-argument QueryUser filters on.
                user.BrokerID = Convert.ToString(d["BroketID"]);

                // 根据用户查询最近的权益，添加到user对象
                sql =
               string.Format(
                   "select * from LastAccountSummaries where ClientID='{0}'", EscapeSql(Convert.ToString(d["ClientID"])));
                // Rebinding dataBase does not disturb the outer foreach, which obtained its
                // enumerator from the first result when the loop started.
                dataBase =
                    _dataAccess.ExecuteDataTable(sql);
                // The summary lookup uses the row's own ClientID, not InvestorId; with several
                // summary rows the last one read wins, and with none both balances keep their
                // defaults.
                foreach (IDataRecordBase u in dataBase)
                {
                    user.PreBalance = Convert.ToDouble(u["BalanceCF"]);
                    // PreAvailable starts equal to PreBalance, both taken from BalanceCF.
                    user.PreAvailable = Convert.ToDouble(u["BalanceCF"]);
                }

                ulist.Add(user);
            }

            return ulist;
        }

        /// <summary>插入报单
        /// </summary>
        /// <param name="pOrder">报单信息</param>
        /// <param name="userID">用户代码</param>
        /// <returns></returns>
        public Order InsertOrder(CThostFtdcOrderField pOrder, string userID,int sessionid,int IsLocalOrder)
        {
            // The returned Order is this new instance; nothing from pOrder is copied into it.
            Order order = new Order();

            // Writes one TOrders row; the column list must stay aligned with the VALUES
            // placeholders and with the parameter names in the array below.
            string sql =
                "INSERT INTO [TOrders](BrokerID,InvestorID,InstrumentID,ExchangeID,OrderRef,SessionID,UserID,OrderPriceType,Direction,CombOffsetFlag,CombHedgeFlag,LimitPrice,OrderLocalID,ClientID,TradingDay,SettlementID,OrderSysID,OrderStatus,OrderType,VolumeTraded,InsertTime,SuspendTime,UpdateTime,CancelTime,VolumeTotal,VolumeTotalOriginal,IsLoaclOrder,ChannelID)" +
                "VALUES (@BrokerID,@InvestorID,@InstrumentID,@ExchangeID,@OrderRef,@SessionID,@UserID,@OrderPriceType,@Direction,@CombOffsetFlag,@CombHedgeFlag,@LimitPrice,@OrderLocalID,@ClientID,@TradingDay,@SettlementID,@OrderSysID,@OrderStatus,@OrderType,@VolumeTraded,@InsertTime,@SuspendTime,@UpdateTime,@CancelTime,@VolumeTotal,@VolumeTotalOriginal,@IsLoaclOrder,@ChannelID)";
            // SessionID comes from the sessionid argument rather than pOrder.SessionID,
            // IsLoaclOrder from the IsLocalOrder argument, and ChannelID is always 0. Only element
            // 0 of CombOffsetFlag and CombHedgeFlag is saved, so a null or empty flag array throws
            // before anything is written. Nullable strings such as OrderLocalID and the four time
            // fields are replaced by "", so their ParameterValue is "" rather than null; both give
            // a zero-length value buffer.
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@BrokerID", pOrder.BrokerID),
                                          new DataBaseParameter(
                                              "@InvestorID", pOrder.InvestorID),
                                          new DataBaseParameter(
                                              "@InstrumentID", pOrder.InstrumentID),
                                          new DataBaseParameter(
                                              "@ExchangeID", pOrder.ExchangeID),
                                          new DataBaseParameter(
                                              "@OrderRef", pOrder.OrderRef),
                                          new DataBaseParameter(
                                              "@SessionID", sessionid),                                         
                                          new DataBaseParameter(
                                              "@UserID", pOrder.UserID),
                                          new DataBaseParameter(
                                              "@OrderPriceType", (int)pOrder.OrderPriceType),
                                          new DataBaseParameter(
                                              "@Direction", (int)pOrder.Direction),
                                          new DataBaseParameter(
                                              "@CombOffsetFlag", (int)pOrder.CombOffsetFlag[0]), 
                                          new DataBaseParameter(
                                              "@CombHedgeFlag", (int)pOrder.CombHedgeFlag[0]),
                                          new DataBaseParameter(
                                              "@LimitPrice", pOrder.LimitPrice),
                                          new DataBaseParameter(
                                              "@OrderLocalID", pOrder.OrderLocalID==null?"":pOrder.OrderLocalID),
                                          new DataBaseParameter(
                                              "@ClientID", pOrder.ClientID==null?"":pOrder.ClientID),
                                          new DataBaseParameter(
                                              "@TradingDay", pOrder.TradingDay==null?"":pOrder.TradingDay),
                                          new DataBaseParameter(
                                              "@SettlementID", pOrder.SettlementID),
                                          new DataBaseParameter(
                                              "@OrderSysID", pOrder.OrderSysID==null?"":pOrder.OrderSysID),
                                          new DataBaseParameter(
                                              "@OrderStatus", (int)pOrder.OrderStatus),
                                          new DataBaseParameter(
                                              "@OrderType", (int)pOrder.OrderType),
                                          new DataBaseParameter(
                                              "@VolumeTraded", pOrder.VolumeTraded),
                                          new DataBaseParameter(
                                              "@InsertTime", pOrder.InsertTime==null?"":pOrder.InsertTime),
                                         new DataBaseParameter(
                                              "@SuspendTime", pOrder.SuspendTime==null?"":pOrder.SuspendTime),
                                         new DataBaseParameter(
                                              "@UpdateTime", pOrder.UpdateTime==null?"":pOrder.UpdateTime),
                                         new DataBaseParameter(
                                              "@CancelTime", pOrder.CancelTime==null?"":pOrder.CancelTime),
                                          new DataBaseParameter(
                                              "@VolumeTotal", pOrder.VolumeTotal),
                                          new DataBaseParameter(
                                              "@VolumeTotalOriginal", pOrder.VolumeTotalOriginal),
                                          new DataBaseParameter(
                                              "@IsLoaclOrder", IsLocalOrder),
                                          new DataBaseParameter(
                                              "@ChannelID", 0)
                                      };
            // Runs the insert through ExecuteScalar, unlike InsertTodayUserTrade, which hands its
            // statement to AddQuery.
            _dataAccess.ExecuteScalar(sql, paramsters);

            return order;
        }

        /// <summary>更新报单
        /// </summary>
        /// <param name="pOrder">成交的,本地订单ID关联</param>
        /// <param name="userID">客户ID</param>
        /// <param name="nChannel">交易渠道</param>
        public void UpdateOrder(CThostFtdcOrderField pOrder, string userId, int nChannel)
        {
            // Changes only OrderStatus, VolumeTraded and OrderSysID; the row is found by BrokerID,
            // InvestorID, InstrumentID, OrderRef, SessionID and UserID.
            string sql =
                "UPDATE [TOrders] SET OrderStatus=@OrderStatus, VolumeTraded=@VolumeTraded, OrderSysID=@OrderSysID where (BrokerID=@BrokerID and InvestorID=@InvestorID and InstrumentID=@InstrumentID and OrderRef=@OrderRef and SessionID=@SessionID and UserID=@UserID)";
            // UserID in the match comes from the userId argument and SessionID from
            // pOrder.SessionID, so a row that InsertOrder stored with a sessionid different from
            // the one pOrder now carries is not found and no row changes.
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@OrderStatus", (int)pOrder.OrderStatus),
                                          new DataBaseParameter(
                                              "@VolumeTraded", pOrder.VolumeTraded),
                                          new DataBaseParameter(
                                              "@OrderSysID", pOrder.OrderSysID), 
                                          new DataBaseParameter(
                                              "@BrokerID", pOrder.BrokerID),
                                          new DataBaseParameter(
                                              "@InvestorID", pOrder.InvestorID),
                                          new DataBaseParameter(
                                              "@InstrumentID", pOrder.InstrumentID), 
                                           new DataBaseParameter(
                                              "@ExchangeID", pOrder.ExchangeID),
                                          new DataBaseParameter(
                                              "@OrderRef", pOrder.OrderRef),
                                          new DataBaseParameter(
                                              "@SessionID", pOrder.SessionID),                                         
                                          new DataBaseParameter(
                                              "@UserID", userId)
                                      };
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

        /// <summary>查询报单信息
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <returns></returns>
        public List<Order> QueryOrders(string investorID)
        {
             // The list is returned empty when no order matches.
             List<Order> ordrerlist = new List<Order>();
             Order item = null;

             // DATEDIFF(dd, TradingDay, GETDATE()) counts day boundaries from TradingDay to the
             // server's current date, so counts of 0, 1 or 2 pass: an order from two days ago is
             // kept, one from three days ago is not, and a TradingDay later than today gives a
             // negative count and also passes. IsLoaclOrder must equal 1.
             string sql = string.Format("SELECT *FROM TOrders WHERE(DATEDIFF(dd, TradingDay, GETDATE()) <= 2 AND InvestorID='{0}' and IsLoaclOrder={1})", EscapeSql(investorID), 1);
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                // A new Order is created per row, so the list items are independent objects.
                item = new Order();
                item.BrokerID = Convert.ToString(record["BrokerID"]);
                item.InvestorID = Convert.ToString(record["InvestorID"]);
                item.InstrumentID = Convert.ToString(record["InstrumentID"]);
                item.ExchangeID = Convert.ToString(record["ExchangeID"]);
                item.OrderRef = Convert.ToString(record["OrderRef"]);
                item.SessionID = Convert.ToInt32(record["SessionID"]);
                item.UserID = Convert.ToString(record["UserID"]);
                item.ChannelID = Convert.ToInt32(record["ChannelID"]);
                item.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                item.OrderPriceType = (OrderPriceType)(byte)Convert.ToInt32(record["OrderPriceType"]);
                // Writes into index 0 of the Order's existing CombOffsetFlag and CombHedgeFlag
                // arrays, so those arrays must already be allocated or this line throws
                // NullReferenceException.
                item.CombOffsetFlag[0] = (byte)Convert.ToInt32(record["CombOffsetFlag"]);
                item.CombHedgeFlag[0] = (byte)Convert.ToInt32(record["CombHedgeFlag"]);

                item.LimitPrice = Convert.ToDouble(record["LimitPrice"]);
                item.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                item.ClientID = Convert.ToString(record["ClientID"]);
                item.TradingDay = Convert.ToString(record["TradingDay"]);
                item.SettlementID = Convert.ToInt32(record["SettlementID"]);
                item.OrderSysID = Convert.ToString(record["OrderSysID"]);
                item.OrderStatus = (CTPOrderStatusType)(byte)Convert.ToInt32(record["OrderStatus"]);
                // OrderType is kept as the stored int here, while QueryTodayUserOrder ignores the
                // stored column and always sets ORDT_Normal.
                item.OrderType = Convert.ToInt32(record["OrderType"]);
                item.VolumeTraded = Convert.ToInt32(record["VolumeTraded"]);
                item.InsertTime =Convert.ToString(record["InsertTime"]);
                item.SuspendTime = Convert.ToString(record["SuspendTime"]);
                item.UpdateTime = Convert.ToString(record["UpdateTime"]);
                item.CancelTime = Convert.ToString(record["CancelTime"]);
                item.VolumeTotal = Convert.ToInt32(record["VolumeTotal"]);
                item.VolumeTotalOriginal = Convert.ToInt32(record["VolumeTotalOriginal"]);

                ordrerlist.Add(item);
            }

            return ordrerlist;
        }

        /// <summary>插入持仓
        /// </summary>
        /// <param name="pPosition"></param>
        public void InsertPosition(Position pPosition)
        {
            // Writes the identifying columns plus Volume, OpenPrice, Margin and ExchMargin;
            // columns that QueryPositions also reads, such as TradeID or SettlementPrice, are not
            // set by this insert.
            string sql =
                "INSERT INTO [TUserPositions](UserID,InvestorID,BrokerID,InstrumentID,ExchangeID,HedgeFlag,Direction,Volume,OpenPrice,Margin,ExchMargin) " +
                "VALUES (@UserID,@InvestorID,@BrokerID,@InstrumentID,@ExchangeID,@HedgeFlag,@Direction,@Volume,@OpenPrice,@Margin,@ExchMargin)";
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@UserID", pPosition.UserID),
                                          new DataBaseParameter(
                                              "@InvestorID", pPosition.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", pPosition.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", pPosition.InstrumentId),
                                          new DataBaseParameter(
                                              "@ExchangeID", pPosition.ExchangeID),
                                          new DataBaseParameter(
                                              "@HedgeFlag", (int)pPosition.HedgeFlag),
                                          new DataBaseParameter(
                                              "@Direction", (int)pPosition.Direction),
                                          new DataBaseParameter(
                                              "@Volume", pPosition.Volume),
                                          new DataBaseParameter(
                                              "@OpenPrice", pPosition.OpenPrice),
                                          new DataBaseParameter(
                                              "@Margin", pPosition.Margin), 
                                          new DataBaseParameter(
                                              "@ExchMargin", pPosition.ExchMargin)
                                      };
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

        /// <summary>更新持仓
        /// </summary>
        /// <param name="pPosition"></param>
        public void UpdatePosition(Position pPosition)
        {
            // Finds the row by UserID, InvestorID, BrokerID, InstrumentId, HedgeFlag and
            // Direction; HedgeFlag appears in both SET and WHERE with the same parameter, so it is
            // rewritten to the value it was matched on and never changes.
            string sql =
                "UPDATE [TUserPositions] SET Volume=@Volume, OpenPrice=@OpenPrice, Margin=@Margin, ExchMargin=@ExchMargin, SettlementPrice=@SettlementPrice, LastSettlementPrice=@LastSettlementPrice, HedgeFlag=@HedgeFlag where UserID=@UserID and InvestorID=@InvestorID and BrokerID=@BrokerID and InstrumentId=@InstrumentId and HedgeFlag=@HedgeFlag and Direction=@Direction";
            // SettlementPrice and LastSettlementPrice are written here but not by InsertPosition,
            // so a new position row gets them only through a later update.
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@Volume", pPosition.Volume),
                                          new DataBaseParameter(
                                              "@OpenPrice", pPosition.OpenPrice),
                                          new DataBaseParameter(
                                              "@Margin", pPosition.Margin),
                                          new DataBaseParameter(
                                              "@ExchMargin", pPosition.ExchMargin),
                                          new DataBaseParameter(
                                              "@SettlementPrice", pPosition.SettlementPrice),
                                          new DataBaseParameter(
                                              "@LastSettlementPrice", pPosition.LastSettlementPrice),
                                          new DataBaseParameter(
                                              "@HedgeFlag", (int)pPosition.HedgeFlag),
                                          new DataBaseParameter(
                                              "@UserID", pPosition.UserID),
                                          new DataBaseParameter(
                                              "@InvestorID", pPosition.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", pPosition.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", pPosition.InstrumentId),
                                           new DataBaseParameter(
                                              "@Direction", (int)pPosition.Direction)
                                      };
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

        /// <summary>根据用户id和BrokerID查询用户
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="brokerId"></param>
        /// <returns></returns>
        public User QueryUser(string userId, string brokerId)
        {
            // Starts as an empty User so the method never returns null; a missing account yields a
            // User whose fields hold their defaults.
            User user = new User();

            // Matches ClientID against userId and the BroketID column against brokerId, both
            // escaped and quoted.
            string sql =
                string.Format(
                    "select * from Accounts where ClientID='{0}' and BroketID='{1}'", EscapeSql(userId), EscapeSql(brokerId));
            IDataCollectionBase dataBase =
                _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase d in dataBase)
            {
                // Each row replaces user with a fresh object, so with several matches the last row
                // wins as a whole rather than field by field.
                user = new User();
                user.ClientType = Convert.ToInt32(d["ClientType"]);
                // Same ClientType mapping as the parameterless QueryUser: 0 keeps ClientID as
                // InvestorId with an empty UserID, other values take InvestorId from
                // ParentClientID.
                if (user.ClientType == 0)
                {
                    user.InvestorId = Convert.ToString(d["ClientID"]);             
                    user.UserID = "";
                }
                else
                {
                    user.InvestorId = Convert.ToString(d["ParentClientID"]);                    
                    user.UserID = Convert.ToString(d["ClientID"]);
                }

                user.UserName = Convert.ToString(d["ClientName"]);
                user.Password = Convert.ToString(d["ClientPW"]);
                user.InvesPwd = Convert.ToString(d["ClientPW"]);
                user.BrokerID = Convert.ToString(d["BroketID"]);

                // 根据用户查询最近的权益，添加到user对象
                sql =
               string.Format(
                   "select * from LastAccountSummaries where ClientID='{0}'", EscapeSql(Convert.ToString(d["ClientID"])));
                // As in the parameterless QueryUser, rebinding dataBase does not affect the
                // enumerator of the enclosing loop.
                dataBase =
                    _dataAccess.ExecuteDataTable(sql);
                foreach (IDataRecordBase u in dataBase)
                {
                    user.PreBalance = Convert.ToDouble(u["BalanceCF"]);
                    user.PreAvailable = Convert.ToDouble(u["BalanceCF"]);
                }
            }

            return user;
        }

        /// <summary>查询持仓信息
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <returns></returns>
        public List<Position> QueryPositions(string investorID)
        {
             List<Position> positionlist = new List<Position>();
             string strTemp = "";
             CTPDirectionType direction;

             // Only InvestorID filters the rows, so positions of every UserID under that investor
             // are returned.
             string sql = string.Format("SELECT *FROM TUserPositions WHERE(InvestorID='{0}')", EscapeSql(investorID));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                // Instrument id and direction are read first because the Position constructor
                // takes them.
                strTemp = Convert.ToString(record["InstrumentID"]);
                direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                Position item = new Position(strTemp,direction);
                item.UserID = Convert.ToString(record["UserID"]);
                // InvestorID is copied from the argument, not the row.
                item.InvestorID = investorID;
                item.BrokerID = Convert.ToString(record["BrokerID"]);    
                item.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                item.OpenDate = Convert.ToString(record["OpenDate"]);
                item.TradeID = Convert.ToString(record["TradeID"]);
                item.Volume = Convert.ToInt32(record["Volume"]);
                item.OpenPrice = Convert.ToDouble(record["OpenPrice"]);
                item.TradingDay = Convert.ToString(record["TradingDay"]);
                item.SettlementID = Convert.ToInt32(record["SettlementID"]);   
                item.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]); 
                item.CloseProfitByDate = Convert.ToDouble(record["CloseProfitByDate"]);
                item.CloseProfitByTrade =Convert.ToDouble(record["CloseProfitByTrade"]);
                item.PositionProfitByDate = Convert.ToDouble(record["PositionProfitByDate"]);
                item.PositionProfitByTrade = Convert.ToDouble(record["PositionProfitByTrade"]);
                item.Margin = Convert.ToDouble(record["Margin"]);
                item.ExchMargin = Convert.ToDouble(record["ExchMargin"]);
                item.MarginRateByMoney = Convert.ToDouble(record["MarginRateByMoney"]);
                item.MarginRateByVolume = Convert.ToDouble(record["MarginRateByVolume"]);                
                item.LastSettlementPrice = Convert.ToDouble(record["LastSettlementPrice"]);  
                item.SettlementPrice = Convert.ToDouble(record["SettlementPrice"]);  
                // TodayPosition is set equal to Volume for every loaded row, whatever its
                // TradingDay.
                item.TodayPosition = item.Volume;

                positionlist.Add(item);
            }

            return positionlist;
        }

        /// <summary>插入成交单
        /// </summary>
        /// <param name="pTrade"></param>
        public void InsertTrade(Trade pTrade)
        {
            // Writes one TTrades row with every value taken from pTrade, including IsLoaclOrder,
            // which QueryTraders later filters on.
            string sql =
                "INSERT INTO [TTrades] (UserID,InvestorID,BrokerID,InstrumentID,OrderRef,ExchangeID,TradeID,Direction,OrderSysID,OffsetFlag,HedgeFlag,ClientID,Price,Volume,TradeType,OrderLocalID,TradeDate,TradeTime,TradingDay,SettlementID,IsLoaclOrder) " +
                "VALUES (@UserID,@InvestorID,@BrokerID,@InstrumentID,@OrderRef,@ExchangeID,@TradeID,@Direction,@OrderSysID,@OffsetFlag,@HedgeFlag,@ClientID,@Price,@Volume,@TradeType,@OrderLocalID,@TradeDate,@TradeTime,@TradingDay,@SettlementID,@IsLoaclOrder)";
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@UserID", pTrade.UserID),
                                          new DataBaseParameter(
                                              "@InvestorID", pTrade.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", pTrade.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", pTrade.InstrumentID),
                                          new DataBaseParameter(
                                              "@OrderRef", pTrade.OrderRef),
                                          new DataBaseParameter(
                                              "@ExchangeID", pTrade.ExchangeID),                                          
                                          new DataBaseParameter(
                                              "@TradeID", pTrade.TradeID),
                                          new DataBaseParameter(
                                              "@Direction", (int)pTrade.Direction),
                                          new DataBaseParameter(
                                              "@OrderSysID", pTrade.OrderSysID),
                                          new DataBaseParameter(
                                              "@OffsetFlag", (int)pTrade.OffsetFlag), 
                                          new DataBaseParameter(
                                              "@HedgeFlag", (int)pTrade.HedgeFlag),
                                          new DataBaseParameter(
                                              "@ClientID", pTrade.ClientID),
                                          new DataBaseParameter(
                                              "@Price", pTrade.Price),
                                          new DataBaseParameter(
                                              "@Volume", pTrade.Volume),
                                          new DataBaseParameter(
                                              "@TradeType", (int)pTrade.TradeType),
                                          new DataBaseParameter(
                                              "@OrderLocalID", pTrade.OrderLocalID),
                                          new DataBaseParameter(
                                              "@TradeDate", pTrade.TradeDate),
                                          new DataBaseParameter(
                                              "@TradeTime", pTrade.TradeTime),
                                         new DataBaseParameter(
                                             "@TradingDay", pTrade.TradingDay),
                                            new DataBaseParameter(
                                                "@SettlementID", pTrade.SettlementID),
                                         new DataBaseParameter(
                                              "@IsLoaclOrder", pTrade.IsLoaclOrder)
                                      };
            _dataAccess.ExecuteScalar(sql, paramsters);
        }

        /// <summary>插入当日报单
        /// </summary>
        /// <param name="trade">成交信息</param>
        /// <param name="sessionid">SessionID</param>
        /// <returns></returns>
        public Order InsertTodayUserOrder(CThostFtdcTradeField trade, int sessionid)
        {
            // Returned unchanged; no field of the trade is copied into it.
            Order order = new Order();

            // Builds a TTodayUserOrder row from a trade rather than from an order, so the
            // order-only columns get values derived from the trade or fixed constants.
            string sql =
                "INSERT INTO [TTodayUserOrder](BrokerID,InvestorID,InstrumentID,ExchangeID,OrderRef,SessionID,UserID,OrderPriceType,Direction,CombOffsetFlag,CombHedgeFlag,LimitPrice,OrderLocalID,ClientID,TradingDay,SettlementID,OrderSysID,OrderStatus,OrderType,VolumeTraded,InsertTime,SuspendTime,UpdateTime,CancelTime,VolumeTotal,VolumeTotalOriginal,IsLoaclOrder,ChannelID)" +
                "VALUES (@BrokerID,@InvestorID,@InstrumentID,@ExchangeID,@OrderRef,@SessionID,@UserID,@OrderPriceType,@Direction,@CombOffsetFlag,@CombHedgeFlag,@LimitPrice,@OrderLocalID,@ClientID,@TradingDay,@SettlementID,@OrderSysID,@OrderStatus,@OrderType,@VolumeTraded,@InsertTime,@SuspendTime,@UpdateTime,@CancelTime,@VolumeTotal,@VolumeTotalOriginal,@IsLoaclOrder,@ChannelID)";
            // OrderPriceType, OrderStatus and OrderType are fixed constants; LimitPrice is the
            // trade price, CombOffsetFlag and CombHedgeFlag hold the trade's single flags, all
            // four time columns get TradeTime, VolumeTraded and VolumeTotalOriginal both get
            // trade.Volume, and VolumeTotal is 0. A trade of volume 3 thus gives a row showing 3
            // traded out of 3 with 0 remaining.
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@BrokerID", trade.BrokerID),
                                          new DataBaseParameter(
                                              "@InvestorID", trade.InvestorID),
                                          new DataBaseParameter(
                                              "@InstrumentID",  trade.InstrumentID),
                                          new DataBaseParameter(
                                              "@ExchangeID", trade.ExchangeID),
                                          new DataBaseParameter(
                                              "@OrderRef", trade.OrderRef),
                                          new DataBaseParameter(
                                              "@SessionID", sessionid),                                         
                                          new DataBaseParameter(
                                              "@UserID", trade.UserID),
                                          new DataBaseParameter(
                                              "@OrderPriceType", 50),
                                          new DataBaseParameter(
                                              "@Direction", (int)trade.Direction),
                                          new DataBaseParameter(
                                              "@CombOffsetFlag", (int)trade.OffsetFlag), 
                                          new DataBaseParameter(
                                              "@CombHedgeFlag", (int)trade.HedgeFlag),
                                          new DataBaseParameter(
                                              "@LimitPrice", trade.Price),
                                          new DataBaseParameter(
                                              "@OrderLocalID", trade.OrderLocalID==null?"":trade.OrderLocalID),
                                          new DataBaseParameter(
                                              "@ClientID", trade.ClientID==null?"":trade.ClientID),
                                          new DataBaseParameter(
                                              "@TradingDay", trade.TradingDay==null?"":trade.TradingDay),
                                          new DataBaseParameter(
                                              "@SettlementID", trade.SettlementID),
                                          new DataBaseParameter(
                                              "@OrderSysID", trade.OrderSysID==null?"":trade.OrderSysID),
                                          new DataBaseParameter(
                                              "@OrderStatus", 48),
                                          new DataBaseParameter(
                                              "@OrderType", 48),
                                          new DataBaseParameter(
                                              "@VolumeTraded", trade.Volume),
                                          new DataBaseParameter(
                                              "@InsertTime", trade.TradeTime),
                                         new DataBaseParameter(
                                              "@SuspendTime", trade.TradeTime),
                                         new DataBaseParameter(
                                              "@UpdateTime", trade.TradeTime),
                                         new DataBaseParameter(
                                              "@CancelTime", trade.TradeTime),
                                          new DataBaseParameter(
                                              "@VolumeTotal", 0),
                                          new DataBaseParameter(
                                              "@VolumeTotalOriginal", trade.Volume),
                                          new DataBaseParameter(
                                              "@IsLoaclOrder", 1),
                                          new DataBaseParameter(
                                              "@ChannelID", 0)
                                      };
            _dataAccess.ExecuteScalar(sql, paramsters);

            return order;
        }

        /// <summary>查询今日报单
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <param name="userId">用户ID，为空则为客户不为空则为用户</param>
        /// <returns></returns>
        public List<CThostFtdcOrderField> QueryTodayUserOrder(string investorId, string userId)
        {
            List<CThostFtdcOrderField> ordrerlist = new List<CThostFtdcOrderField>();

            // UserID is compared for equality, so an empty userId selects the rows stored with
            // UserID ''; a null userId does the same, because EscapeSql returns null and
            // string.Format writes it as empty text.
            string sql =
                 string.Format("SELECT *FROM TTodayUserOrder WHERE(InvestorID='{0}' and UserID='{1}')", EscapeSql(investorId), EscapeSql(userId));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                // The flag arrays are allocated here with five bytes each; only index 0 is filled
                // from the single stored flag, so indexes 1 to 4 stay zero.
                CThostFtdcOrderField item = new CThostFtdcOrderField();
                item.CombOffsetFlag = new byte[5];
                item.CombHedgeFlag = new byte[5];

                item.BrokerID = Convert.ToString(record["BrokerID"]);
                item.InvestorID = Convert.ToString(record["InvestorID"]);
                item.InstrumentID = Convert.ToString(record["InstrumentID"]);
                item.ExchangeID = Convert.ToString(record["ExchangeID"]);
                item.OrderRef = Convert.ToString(record["OrderRef"]);
                item.SessionID = Convert.ToInt32(record["SessionID"]);
                item.UserID = Convert.ToString(record["UserID"]);
                item.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                item.OrderPriceType = (OrderPriceType)(byte)Convert.ToInt32(record["OrderPriceType"]);
                item.CombOffsetFlag[0] = (byte)Convert.ToInt32(record["CombOffsetFlag"]);
                item.CombHedgeFlag[0] = (byte)Convert.ToInt32(record["CombHedgeFlag"]);
                item.LimitPrice = Convert.ToDouble(record["LimitPrice"]);
                item.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                item.ClientID = Convert.ToString(record["ClientID"]);
                item.TradingDay = Convert.ToString(record["TradingDay"]);
                item.SettlementID = Convert.ToInt32(record["SettlementID"]);
                item.OrderSysID = Convert.ToString(record["OrderSysID"]);
                item.OrderStatus = (CTPOrderStatusType)(byte)Convert.ToInt32(record["OrderStatus"]);
                // OrderType is always ORDT_Normal; the stored OrderType column is not read.
                item.OrderType = CTPOrderType.ORDT_Normal;
                item.VolumeTraded = Convert.ToInt32(record["VolumeTraded"]);
                item.InsertTime =Convert.ToString(record["InsertTime"]);
                item.SuspendTime = Convert.ToString(record["SuspendTime"]);
                item.UpdateTime = Convert.ToString(record["UpdateTime"]);
                item.CancelTime = Convert.ToString(record["CancelTime"]);
                item.VolumeTotal = Convert.ToInt32(record["VolumeTotal"]);
                item.VolumeTotalOriginal = Convert.ToInt32(record["VolumeTotalOriginal"]);

                ordrerlist.Add(item);
            }

            return ordrerlist;
        }

        /// <summary>删除今日报单
        /// </summary>
        /// <param name="investorId"></param>
        /// <param name="userID"></param>
        public void DeleteTodayUserOrder(string investorId, string userID)
        {
            // Removes every TTodayUserOrder row for the investor and user pair; an empty or null
            // userID deletes the rows whose UserID is ''.
            string sql = string.Format("Delete [TTodayUserOrder] WHERE (investorId='{0}' and UserID='{1}')", EscapeSql(investorId), EscapeSql(userID));
            _dataAccess.ExecuteNonQuery(sql);
        }

        /// <summary>查询当日成交
        /// </summary>
        /// <param name="investorID"></param>
        /// <returns></returns>
        public List<CThostFtdcTradeField> QueryTodayUserTrade(string investorId, string userId)
        {
            List<CThostFtdcTradeField> tradelist = new List<CThostFtdcTradeField>();

            // Reads the TTodayUserTrade rows for the pair across all trading days and returns them
            // as CThostFtdcTradeField values; the closed-trade columns are read only by the
            // three-argument overload.
            string sql = string.Format("SELECT *FROM TTodayUserTrade WHERE(InvestorID='{0}' and UserID='{1}')", EscapeSql(investorId), EscapeSql(userId));
            IDataCollectionBase dataBase = _dataAccess.ExecuteDataTable(sql);
            foreach (IDataRecordBase record in dataBase)
            {
                // A new trade object is built per row, so the items in the list are separate
                // instances.
                CThostFtdcTradeField trade = new CThostFtdcTradeField();

                trade.UserID = Convert.ToString(record["UserID"]);
                trade.InvestorID = Convert.ToString(record["InvestorID"]);
                trade.BrokerID = Convert.ToString(record["BrokerID"]);
                trade.InstrumentID = Convert.ToString(record["InstrumentID"]);
                trade.OrderRef = Convert.ToString(record["OrderRef"]);
                trade.TradeID = Convert.ToString(record["TradeID"]);
                trade.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                trade.OrderSysID = Convert.ToString(record["OrderSysID"]);
                trade.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                trade.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                trade.ClientID = Convert.ToString(record["ClientID"]);
                trade.ExchangeID = Convert.ToString(record["ExchangeID"]);
                trade.Price = Convert.ToDouble(record["Price"]);
                trade.Volume = Convert.ToInt32(record["Volume"]);
                trade.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                trade.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                trade.TradeDate = Convert.ToString(record["TradeDate"]);
                trade.TradeTime = Convert.ToString(record["TradeTime"]);
                trade.TradingDay = Convert.ToString(record["TradingDay"]);
                trade.SettlementID = Convert.ToInt32(record["SettlementID"]); 

                tradelist.Add(trade);
            }

            return tradelist;
        }

        /// <summary>插入当日成交信息
        /// </summary>
        /// <param name="pTrade"></param>
        public void InsertTodayUserTrade(Trade pTrade, string userId, int volume)
        {
            // Writes a TTodayUserTrade row whose UserID and Volume come from the arguments instead
            // of pTrade, together with the five closed-trade columns; with pTrade.Volume 5 and
            // volume 2 the stored Volume is 2.
            string sql =
               "INSERT INTO [TTodayUserTrade] (UserID,InvestorID,BrokerID,InstrumentID,OrderRef,ExchangeID,TradeID,Direction,OrderSysID,OffsetFlag,HedgeFlag,ClientID,Price,Volume,TradeType,OrderLocalID,TradeDate,TradeTime,TradingDay,SettlementID,IsLoaclOrder,ClosedTradeId,ClosedTradeVolume,ClosedTradePrice,CloseTradingDay,ClosedTradeUserId) " +
               "VALUES (@UserID,@InvestorID,@BrokerID,@InstrumentID,@OrderRef,@ExchangeID,@TradeID,@Direction,@OrderSysID,@OffsetFlag,@HedgeFlag,@ClientID,@Price,@Volume,@TradeType,@OrderLocalID,@TradeDate,@TradeTime,@TradingDay,@SettlementID,@IsLoaclOrder,@ClosedTradeId,@ClosedTradeVolume,@ClosedTradePrice,@CloseTradingDay,@ClosedTradeUserId)";
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@UserID", userId),
                                          new DataBaseParameter(
                                              "@InvestorID", pTrade.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", pTrade.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", pTrade.InstrumentID),
                                          new DataBaseParameter(
                                              "@OrderRef", pTrade.OrderRef),
                                          new DataBaseParameter(
                                              "@ExchangeID", pTrade.ExchangeID),
                                          new DataBaseParameter(
                                              "@TradeID", pTrade.TradeID),
                                          new DataBaseParameter(
                                              "@Direction", (int)pTrade.Direction),
                                          new DataBaseParameter(
                                              "@OrderSysID", pTrade.OrderSysID),
                                          new DataBaseParameter(
                                              "@OffsetFlag", (int)pTrade.OffsetFlag), 
                                          new DataBaseParameter(
                                              "@HedgeFlag", (int)pTrade.HedgeFlag),
                                          new DataBaseParameter(
                                              "@ClientID", pTrade.ClientID),
                                          new DataBaseParameter(
                                              "@Price", pTrade.Price),
                                          new DataBaseParameter(
                                              "@Volume", volume),
                                          new DataBaseParameter(
                                              "@TradeType", (int)pTrade.TradeType),
                                          new DataBaseParameter(
                                              "@OrderLocalID", pTrade.OrderLocalID),
                                          new DataBaseParameter(
                                              "@TradeDate", pTrade.TradeDate),
                                          new DataBaseParameter(
                                              "@TradeTime", pTrade.TradeTime),
                                          new DataBaseParameter(
                                              "@TradingDay", pTrade.TradingDay),
                                          new DataBaseParameter(
                                              "@SettlementID", pTrade.SettlementID),
                                          new DataBaseParameter(
                                              "@IsLoaclOrder", pTrade.IsLoaclOrder),
                                          new DataBaseParameter(
                                              "@ClosedTradeId", pTrade.ClosedTradeId),
                                          new DataBaseParameter(
                                              "@ClosedTradeVolume", pTrade.ClosedTradeVolume),
                                          new DataBaseParameter(
                                              "@ClosedTradePrice", pTrade.ClosedTradePrice),
                                           new DataBaseParameter(
                                              "@CloseTradingDay", pTrade.CloseTradingDay),
                                           new DataBaseParameter(
                                              "@ClosedTradeUserId", pTrade.ClosedTradeUserId)
                                      };
            // Handed to AddQuery rather than ExecuteScalar; when the statement actually runs is up
            // to the data access object, and UpdateTodayUserTrade uses the same call.
            _dataAccess.AddQuery(sql, paramsters);
        }

        /// <summary>更新当日成交信息
        /// </summary>
        /// <param name="pTrade"></param>
        public void UpdateTodayUserTrade(Trade pTrade, string userId, int volume)
        {
            // Sets only Volume on the row keyed by UserID, TradeID and TradingDay; userId and
            // volume come from the arguments, so pTrade supplies just TradeID and TradingDay.
            string sql =
               "UPDATE [TTodayUserTrade] SET Volume=@Volume where UserID=@UserID and TradeID=@TradeID and TradingDay=@TradingDay";
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@Volume", volume),
                                          new DataBaseParameter(
                                              "@UserID", userId),
                                          new DataBaseParameter(
                                              "@TradeID", pTrade.TradeID),
                                          new DataBaseParameter(
                                              "@TradingDay", pTrade.TradingDay)
                                      };
            // Queued like the insert, so it runs after the insert of the row it changes.
            _dataAccess.AddQuery(sql, paramsters);
        }

        /// <summary>删除当日成交信息
        /// </summary>
        public void DeleteTodayUserTrade()
        {
            // No WHERE clause: every TTodayUserTrade row, for all users and days, is removed.
            string sql = string.Format("Delete [TTodayUserTrade]");
            _dataAccess.ExecuteNonQuery(sql);
        }

        /// <summary>删除当日成交信息
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="tradeID"></param>
        /// <param name="tradingDay"></param>
        public void DeleteTodayUserTrade(string userID, string tradeID, string tradingDay)
        {
            // TradingData.DeletePositionDetails runs with the same three keys before the database
            // delete; if the delete then throws, that call has already happened.
            TradingData.DeletePositionDetails(userID, tradeID, tradingDay);

            // Deletes by UserID, TradeID and TradingDay, the same key UpdateTodayUserTrade matches
            // on.
            string sql = string.Format("Delete [TTodayUserTrade] WHERE (UserID='{0}' and TradeID='{1}' and TradingDay='{2}')", EscapeSql(userID), EscapeSql(tradeID), EscapeSql(tradingDay));
            _dataAccess.ExecuteNonQuery(sql);
        }
        
        /// <summary>查询成交信息
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <returns></returns>
        public List<Trade> QueryTraders(string investorID)
        {
            List<Trade> tlist = new List<Trade>();
             Trade ptrader = null;

             // The argument named investorID is compared with the UserID column, and only rows
             // with IsLoaclOrder 1 are read; the 1 is formatted in without quotes.
             string sql = string.Format("SELECT *FROM TTrades WHERE(UserID='{0}' and IsLoaclOrder={1})", EscapeSql(investorID), 1);
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
               // A new Trade per row; fields not read below keep the Trade's defaults.
               ptrader = new Trade();

               ptrader.UserID = Convert.ToString(record["UserID"]);
               ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
               ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
               ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
               ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
               ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
               ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
               ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
               ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
               ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
               ptrader.Price = Convert.ToDouble(record["Price"]);
               ptrader.Volume = Convert.ToInt32(record["Volume"]);
               ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
               ptrader.TradeID =Convert.ToString(record["TradeID"]);
               ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
               ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
               ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
               ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
               ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
               ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

               tlist.Add(ptrader);
            }

            return tlist;
        }

        /// <summary>删除成交信息
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="tradeID"></param>
        /// <param name="tradingDay"></param>
        public void DeletePositionTrade(string userID, string tradeID, string tradingDay)
        {
            // Calls TradingData.DeletePositionDetails first and then deletes the TPositionTrades
            // row with the same UserID, TradeID and TradingDay, in the same order as the
            // three-argument DeleteTodayUserTrade.
            TradingData.DeletePositionDetails(userID, tradeID, tradingDay);

            string sql = string.Format("Delete [TPositionTrades] WHERE (UserID='{0}' and TradeID='{1}' and TradingDay='{2}')", EscapeSql(userID), EscapeSql(tradeID), EscapeSql(tradingDay));
            _dataAccess.ExecuteNonQuery(sql);
        }

        /// <summary>更新成交信息
        /// </summary>
        /// <param name="pTrade"></param>
        public void UpdatePositionTrade(Trade pTrade, string userId)
        {
            // TradingData.UpdatePositionDetails runs before the SQL statement, with the same
            // pTrade and userId.
            TradingData.UpdatePositionDetails(pTrade,userId);

            // The row is located by pTrade.UserID, TradeID and TradingDay, while SET writes UserID
            // from userId, so one call can move a row to another user: with pTrade.UserID u1 and
            // userId u2, the u1 row afterwards belongs to u2. The numeric values are formatted
            // into quoted literals rather than passed as parameters.
            string sql = string.Format("UPDATE [TPositionTrades] SET IsClosed='{0}', Volume='{1}', ClosedVolume='{2}', Price='{3}', UserID='{4}'  WHERE (UserID='{5}' and TradeID='{6}' and TradingDay='{7}')", pTrade.isClosed, pTrade.Volume, pTrade.ClosedVolume, pTrade.Price, EscapeSql(userId), EscapeSql(pTrade.UserID), EscapeSql(pTrade.TradeID), EscapeSql(pTrade.TradingDay));
            _dataAccess.ExecuteNonQuery(sql);
        }

        /// <summary>查询当日成交信息
        /// </summary>
        /// <param name="investorId"></param>
        /// <param name="userId"></param>
        /// <param name="tradingday"></param>
        public List<Trade> QueryTodayUserTrade(string investorId, string userId, string tradingday)
        {
             List<Trade> tranlist = new List<Trade>();

            // Adds a TradingDay filter to the two-argument overload and returns Trade objects that
            // also carry the five closed-trade columns written by InsertTodayUserTrade.
            string sql = string.Format("SELECT *FROM TTodayUserTrade WHERE(InvestorID='{0}' and UserID='{1}' and TradingDay='{2}')", EscapeSql(investorId), EscapeSql(userId), EscapeSql(tradingday));
            IDataCollectionBase dataBase = _dataAccess.ExecuteDataTable(sql);
            foreach (IDataRecordBase record in dataBase)
            {
                Trade trade = new Trade();
                trade.UserID = Convert.ToString(record["UserID"]);
                trade.InvestorID = Convert.ToString(record["InvestorID"]);
                trade.BrokerID = Convert.ToString(record["BrokerID"]);
                trade.InstrumentID = Convert.ToString(record["InstrumentID"]);
                trade.OrderRef = Convert.ToString(record["OrderRef"]);
                trade.TradeID = Convert.ToString(record["TradeID"]);
                trade.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                trade.OrderSysID = Convert.ToString(record["OrderSysID"]);
                trade.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                trade.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                trade.ClientID = Convert.ToString(record["ClientID"]);
                trade.ExchangeID = Convert.ToString(record["ExchangeID"]);
                trade.Price = Convert.ToDouble(record["Price"]);
                trade.Volume = Convert.ToInt32(record["Volume"]);
                trade.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                trade.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                trade.TradeDate = Convert.ToString(record["TradeDate"]);
                trade.TradeTime = Convert.ToString(record["TradeTime"]);
                trade.TradingDay = Convert.ToString(record["TradingDay"]);
                trade.SettlementID = Convert.ToInt32(record["SettlementID"]);

                // The closed-trade columns are read after the ordinary trade fields; a DBNull in
                // ClosedTradeVolume or ClosedTradePrice makes the numeric conversion throw
                // InvalidCastException.
                trade.ClosedTradeId = Convert.ToString(record["ClosedTradeId"]);
                trade.ClosedTradeVolume = Convert.ToInt32(record["ClosedTradeVolume"]);                
                trade.CloseTradingDay = Convert.ToString(record["CloseTradingDay"]);
                trade.ClosedTradeUserId = Convert.ToString(record["ClosedTradeUserId"]);

                trade.ClosedTradePrice = Convert.ToDouble(record["ClosedTradePrice"]);

                tranlist.Add(trade);
            }

            return tranlist;
        }

        /// <summary>查询成交信息
        ///OffsetFlag不等于开就为平
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <param name="userId">平仓成交</param>
        /// <param name="orderSysID"></param>
        /// <returns></returns>
        public Trade QueryPositionTradeByOrderSysId(string investorId, string userID, string orderSysID, string tradingDay)
        {
            // Stays null unless a row is found, so callers have to check the result for null.
            Trade ptrader = null;

            // 平仓成交
            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (InvestorID='{0}' and UserID='{1}' and OrderSysID='{2}' and TradingDay='{3}')", EscapeSql(investorId), EscapeSql(userID), EscapeSql(orderSysID), EscapeSql(tradingDay));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            // Returns early when ExecuteDataTable yields null, since a foreach over a null
            // collection would throw NullReferenceException.
            if (database == null)
                return null;

            foreach (IDataRecordBase record in database)
            {
               ptrader = new Trade();

               ptrader.UserID = Convert.ToString(record["UserID"]);
               ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
               ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
               ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
               ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
               ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
               ptrader.TradeID =Convert.ToString(record["TradeID"]);
               ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
               ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
               ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
               ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
               ptrader.ClientID = Convert.ToString(record["ClientID"]);
               ptrader.Price = Convert.ToDouble(record["Price"]);
               ptrader.Volume = Convert.ToInt32(record["Volume"]);
               ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
               ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
               ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
               ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
               ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
               ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
               ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

               // Only the first row is used; break leaves any further matches unread, and which
               // row comes first depends on the database, as the query has no ORDER BY.
               break;
            }

            return ptrader;
        }

        /// <summary>持仓当日成交
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="tradeID"></param>
        /// <returns></returns>
        public Trade QueryPositionTrade(string userID, string tradeID)
        {
            // Unlike the three-argument overload, this one starts with a new Trade, so no match
            // returns a Trade holding default values instead of null.
            Trade ptrader = new Trade();

            // 平仓成交
            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (UserID='{0}' and TradeID='{1}')", EscapeSql(userID), EscapeSql(tradeID));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            // Filters only by UserID and TradeID, so the same TradeID on different trading days
            // can match; break keeps the first row returned.
            foreach (IDataRecordBase record in database)
            {
               ptrader.UserID = Convert.ToString(record["UserID"]);
               ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
               ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
               ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
               ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
               ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
               ptrader.TradeID = Convert.ToString(record["TradeID"]);
               ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
               ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
               ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
               ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
               ptrader.ClientID = Convert.ToString(record["ClientID"]);
               ptrader.Price = Convert.ToDouble(record["Price"]);
               ptrader.Volume = Convert.ToInt32(record["Volume"]);
               ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
               ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
               ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
               ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
               ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
               ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
               ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

               break;
            }

            return ptrader;
        }

        /// <summary>持仓当日成交
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="tradeID"></param>
        /// <param name="tradeDate"></param>
        /// <returns></returns>
        public Trade QueryPositionTrade(string userID, string tradeID,string tradeDate)
        {
            // Stays null when no row matches TradingDay as well as UserID and TradeID.
            Trade ptrader = null;

            // 平仓成交
            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (UserID='{0}' and TradeID='{1}' and TradingDay='{2}')", EscapeSql(userID), EscapeSql(tradeID), EscapeSql(tradeDate));
            // The tradeDate argument is compared with the TradingDay column, not with TradeDate.
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ptrader = new Trade();

                ptrader.UserID = Convert.ToString(record["UserID"]);
                ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
                ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
                ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
                ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ptrader.TradeID = Convert.ToString(record["TradeID"]);
                ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ptrader.ClientID = Convert.ToString(record["ClientID"]);
                ptrader.Price = Convert.ToDouble(record["Price"]);
                ptrader.Volume = Convert.ToInt32(record["Volume"]);
                ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
                ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
                ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                // Stops after the first match.
                break;
            }

            return ptrader;
        }

        /// <summary>
        /// Returns the open, local TPositionTrades row with the lowest numeric TradeID for an
        /// investor, instrument, direction and offset flag, or null when none match; rows need
        /// IsClosed 0 and IsLoaclOrder 1.
        /// </summary>
        public Trade QueryPositionTrade(string investorID, string userId, string instrumentId, CTPDirectionType direction, OffsetFlagType offsetFlag)
        {
            // sqlday stays empty in this method, so no TradingDay condition is appended to the
            // WHERE clause.
            string sqlday = "";
            Trade ret = null;
            List<Trade> list = new List<Trade>();

            // The WHERE clause is built piece by piece; the enum values are written as their
            // numbers inside quotes, for example Direction='n', and the two string ids go through
            // EscapeSql.
            string sql = @"SELECT * FROM TPositionTrades WHERE (";
            sql += "InvestorID='";
            sql += EscapeSql(investorID);
            sql += "' AND ";
            sql += "InstrumentID='";
            sql += EscapeSql(instrumentId);
            sql += "' AND ";
            sql += "Direction='";
            sql += (int)direction;
            sql += "' AND ";
            sql += "OffsetFlag='";
            sql += (int)offsetFlag;
            sql += "' AND ";
            sql += "IsClosed='";
            sql += (int)0;
            sql += "' AND ";
            sql += "IsLoaclOrder='";
            sql += "1'";
            sql += sqlday;
            sql += ") ";
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ret = new Trade();
                ret.UserID = Convert.ToString(record["UserID"]);
                ret.InvestorID = Convert.ToString(record["InvestorID"]);
                ret.BrokerID = Convert.ToString(record["BrokerID"]);
                ret.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ret.OrderRef = Convert.ToString(record["OrderRef"]);
                ret.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ret.TradeID = Convert.ToString(record["TradeID"]);
                ret.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ret.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ret.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ret.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ret.ClientID = Convert.ToString(record["ClientID"]);
                ret.Price = Convert.ToDouble(record["Price"]);
                ret.Volume = Convert.ToInt32(record["Volume"]);
                ret.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ret.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ret.TradeDate = Convert.ToString(record["TradeDate"]);
                ret.TradeTime = Convert.ToString(record["TradeTime"]);
                ret.TradingDay = Convert.ToString(record["TradingDay"]);
                ret.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ret.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                // 按成交编号排序
                int id = int.Parse(ret.TradeID.Trim());
                // The numeric TradeID is the sort key; int.Parse accepts surrounding spaces but
                // throws FormatException on other non-digit text and OverflowException above
                // int.MaxValue.
                ret.nDataTime = id;

                list.Add(ret);
            }

            // Ascending by the TradeID number, so TradeID 9 sorts before 10 even though "10" would
            // come first as text.
            list.Sort((Trade _t1, Trade _t2) => { return (_t1.nDataTime.CompareTo(_t2.nDataTime)); });

            Trade tret;
            // Only the smallest entry is returned and the rest of the sorted list is discarded.
            if (list.Count > 0)
                tret = list[0];
            else
                tret = null;

            return tret;
        }

        /// <summary>根据TradeID查询持仓
        /// </summary>
        /// <param name="investorId"></param>
        /// <param name="tradeID"></param>
        /// <param name="tradingDay"></param>
        public Trade QueryPositionTradeById(string investorId, string tradeID, string tradingDay)
        {
            // Same lookup shape as QueryPositionTradeByOrderSysId but keyed by InvestorID, TradeID
            // and TradingDay; the result is null when the collection is null or empty.
            Trade ptrader = null;

            // 平仓成交
            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (InvestorID='{0}' and TradeID='{1}' and TradingDay='{2}')", EscapeSql(investorId), EscapeSql(tradeID), EscapeSql(tradingDay));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            if (database == null)
                return null;

            foreach (IDataRecordBase record in database)
            {
                ptrader = new Trade();

                ptrader.UserID = Convert.ToString(record["UserID"]);
                ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
                ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
                ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
                ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ptrader.TradeID = Convert.ToString(record["TradeID"]);
                ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ptrader.ClientID = Convert.ToString(record["ClientID"]);
                ptrader.Price = Convert.ToDouble(record["Price"]);
                ptrader.Volume = Convert.ToInt32(record["Volume"]);
                ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
                ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
                ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
                ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                // Only the first matching row is used.
                break;
            }

            return ptrader;
        }

        /// <summary>查询持仓成交信息
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <returns></returns>
        public List<Trade> QueryPositionTrades(string investorID)
        {
            List<Trade> tlist = new List<Trade>();
            Trade ptrader = null;

            // Filters on InvestorID and IsLoaclOrder, here with the 1 in quotes whereas
            // QueryTraders writes it unquoted; rows of every UserID under the investor are
            // included whether IsClosed is set or not.
            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (InvestorID='{0}' and IsLoaclOrder='{1}')", EscapeSql(investorID), 1);
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ptrader = new Trade();

                ptrader.UserID = Convert.ToString(record["UserID"]);
                ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
                 ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
                ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
                ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ptrader.TradeID =Convert.ToString(record["TradeID"]);
                 ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ptrader.ClientID = Convert.ToString(record["ClientID"]);
                ptrader.Price = Convert.ToDouble(record["Price"]);
                ptrader.Volume = Convert.ToInt32(record["Volume"]);
                ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
                ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
                ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
                ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                tlist.Add(ptrader);
            }

            return tlist;
        }

        /// <summary>查询持仓成交信息
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <returns></returns>
        public List<Trade> QueryPositionTradesByUserId(string investorID)
        {
            List<Trade> tlist = new List<Trade>();
            Trade ptrader = null;

            // The argument is compared with UserID, so this returns one user's local position
            // trades across all investors.
            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (UserID='{0}' and IsLoaclOrder='{1}')", EscapeSql(investorID), 1);
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ptrader = new Trade();

                ptrader.UserID = Convert.ToString(record["UserID"]);
                ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
                ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
                ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
                ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ptrader.TradeID = Convert.ToString(record["TradeID"]);
                ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ptrader.ClientID = Convert.ToString(record["ClientID"]);
                ptrader.Price = Convert.ToDouble(record["Price"]);
                ptrader.Volume = Convert.ToInt32(record["Volume"]);
                ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
                ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
                ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
                ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                tlist.Add(ptrader);
            }

            return tlist;
        }

        /// <summary>查询持仓成交信息
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <returns></returns>
        public List<Trade> QueryPositionTradesByUserId(string investorId,string brokerId)
        {
            List<Trade> tlist = new List<Trade>();
            Trade ptrader = null;

            // Matches UserID against investorId and BrokerID against brokerId with no IsLoaclOrder
            // filter, so rows with any IsLoaclOrder value are returned.
            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (UserID='{0}' and BrokerID='{1}')", EscapeSql(investorId), EscapeSql(brokerId));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ptrader = new Trade();

                ptrader.UserID = Convert.ToString(record["UserID"]);
                ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
                ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
                ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
                ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ptrader.TradeID = Convert.ToString(record["TradeID"]);
                ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ptrader.ClientID = Convert.ToString(record["ClientID"]);
                ptrader.Price = Convert.ToDouble(record["Price"]);
                ptrader.Volume = Convert.ToInt32(record["Volume"]);
                ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
                ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
                ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
                ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                tlist.Add(ptrader);
            }

            return tlist;
        }

        /// <summary>根据userId查询成交信息
        /// </summary>
        /// <param name="investorID">客户ID</param>
        /// <returns></returns>
        public Dictionary<string, Trade> QueryInvestorTradersByUserId(string investorID)
        {
            Dictionary<string, Trade> tDic = new Dictionary<string, Trade>();
            Trade ptrader;

            // Matches UserID only, with no IsLoaclOrder filter, unlike QueryTraders.
            string sql = string.Format("SELECT *FROM TTrades WHERE(UserID='{0}')", EscapeSql(investorID));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ptrader = new Trade();

                ptrader.UserID = Convert.ToString(record["UserID"]);
                ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
                ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
                ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
                ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ptrader.Price = Convert.ToDouble(record["Price"]);
                ptrader.Volume = Convert.ToInt32(record["Volume"]);
                ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ptrader.TradeID = Convert.ToString(record["TradeID"]);
                ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);               
                ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
                ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
                ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);                
                ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                // The key joins InvestorID, TradeID and TradingDay with no separator, so A, 7 and
                // B give A7B; a later row with the same key replaces the earlier one.
                string strKey = string.Format("{0}{1}{2}", ptrader.InvestorID, ptrader.TradeID, ptrader.TradingDay);
                tDic[strKey] = ptrader;
            }

            return tDic;
        }

        /// <summary>查询持仓成交信息
        /// </summary>
        /// <param name="investorID"></param>
        /// <returns></returns>
        public List<Trade> QueryPositionTrades(string investorID, string userID)
        {
            List<Trade> tlist = new List<Trade>();
            Trade ptrader = null;

            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (InvestorID='{0}' and UserID='{1}' and IsLoaclOrder='{2}')", EscapeSql(investorID), EscapeSql(userID), 1);
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ptrader = new Trade();

                ptrader.UserID = Convert.ToString(record["UserID"]);
                ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
                ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
                ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
                ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ptrader.TradeID = Convert.ToString(record["TradeID"]);
                ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ptrader.ClientID = Convert.ToString(record["ClientID"]);
                ptrader.Price = Convert.ToDouble(record["Price"]);
                ptrader.Volume = Convert.ToInt32(record["Volume"]);
                ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
                ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
                ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
                ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);               
                ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                tlist.Add(ptrader);
            }

            return tlist;
        }

        /// <summary>查询合约风险度
        /// </summary>
        /// <param name="investorID">账户</param>
        /// <param name="userID">用户</param>
        /// <returns></returns>
        public Dictionary<string, CContractRisk> QueryContractRisk(string investorID, string userID)
        {
            Dictionary<string, CContractRisk> tlist = new Dictionary<string, CContractRisk>();
            CContractRisk risk = null;

            // Filters TContractRisk on both UserID and InvestorID, with both values escaped and
            // quoted.
            string sql = string.Format("select * from TContractRisk where (UserID='{0}' and InvestorID='{1}')", EscapeSql(userID), EscapeSql(investorID));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                risk = new CContractRisk();
                // All four risk values go through Convert.ToInt32; if a column holds a fractional
                // number it is rounded to the nearest integer with halves going to the even
                // neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
                risk.RiskVolume = Convert.ToInt32(record["RiskVolume"]);
                risk.RiskMargin =Convert.ToInt32(record["RiskMargin"]);
                risk.RiskLoss = Convert.ToInt32(record["RiskLoss"]);
                risk.RiskTradeCount = Convert.ToInt32(record["RiskTradeCount"]);

                tlist[investorID] = risk;
                }

            return tlist;
        }

        /// <summary>
        /// Returns the open, local TPositionTrades rows for an investor, instrument, direction and
        /// offset flag, ordered by TradeDate and then TradeID, with closeday limiting them to
        /// today's or other trading days; a row belonging to userId, when present, is then moved to
        /// the front.
        /// </summary>
        public List<Trade> QueryPositionTrades(string investorID, string userId, string instrumentId, CTPDirectionType direction, OffsetFlagType offsetFlag, OffsetFlagType closeday, string today)
        {
            string sqlday = "";
            Trade ret = null;
            Trade ft = null;
            List<Trade> list = new List<Trade>();

            // OF_CloseToday keeps rows whose TradingDay equals today, OF_CloseYesterday keeps rows
            // whose TradingDay differs from it, and any other flag adds no day condition; with
            // today T the appended text is AND TradingDay='T' or AND TradingDay<>'T'.
            switch (closeday)
            {
                case OffsetFlagType.OF_CloseToday:
                    sqlday = @" AND TradingDay='";
                    sqlday += EscapeSql(today);
                    sqlday += "'";
                    break;
                case OffsetFlagType.OF_CloseYesterday:
                    sqlday = @" AND TradingDay<>'";
                    sqlday += EscapeSql(today);
                    sqlday += "'";
                    break;
                default:
                    break;
            }

            // Same base filter as the five-argument QueryPositionTrade, InvestorID, InstrumentID,
            // Direction, OffsetFlag, IsClosed 0 and IsLoaclOrder 1, followed by the optional day
            // clause.
            string sql = @"SELECT * FROM TPositionTrades WHERE (";
            sql += "InvestorID='";
            sql += EscapeSql(investorID);
            sql += "' AND ";
            sql += "InstrumentID='";
            sql += EscapeSql(instrumentId);
            sql += "' AND ";
            sql += "Direction='";
            sql += (int)direction;
            sql += "' AND ";
            sql += "OffsetFlag='";
            sql += (int)offsetFlag;
            sql += "' AND ";
            sql += "IsClosed='";
            sql += (int)0;
            sql += "' AND ";
            sql += "IsLoaclOrder='";
            sql += "1'";
            sql += sqlday;
            sql += ") ";
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ret = new Trade();
                ret.UserID = Convert.ToString(record["UserID"]);
                ret.InvestorID = Convert.ToString(record["InvestorID"]);
                ret.BrokerID = Convert.ToString(record["BrokerID"]);
                ret.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ret.OrderRef = Convert.ToString(record["OrderRef"]);
                ret.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ret.TradeID = Convert.ToString(record["TradeID"]);
                ret.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ret.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ret.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ret.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ret.ClientID = Convert.ToString(record["ClientID"]);
                ret.Price = Convert.ToDouble(record["Price"]);
                ret.Volume = Convert.ToInt32(record["Volume"]);
                ret.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ret.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ret.TradeDate = Convert.ToString(record["TradeDate"]);
                ret.TradeTime = Convert.ToString(record["TradeTime"]);
                ret.TradingDay = Convert.ToString(record["TradingDay"]);
                ret.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ret.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);
                // ft ends up as the last row read whose UserID equals userId; earlier matches are
                // replaced.
                if (ret.UserID == userId)
                    ft = ret;

                // Builds a sort key from the first eight characters of TradeDate: characters 0 to
                // 3 form iYear and 4 to 7 form iSecond. A TradeDate shorter than eight characters
                // throws IndexOutOfRangeException, and a non-digit character yields a value
                // outside 0 to 9 without any error.
                int iYear = ret.TradeDate[0] - '0';
                iYear *= 1000;
                iYear = iYear + (ret.TradeDate[1] - '0') * 100 + (ret.TradeDate[2] - '0') * 10 + (ret.TradeDate[3] - '0');
                int iSecond1 = (ret.TradeDate[4] - '0') * 1000;
                int iSecond2 = (ret.TradeDate[5] - '0') * 100;
                int iSecond3 = (ret.TradeDate[6] - '0') * 10;
                int iSecond4 = ret.TradeDate[7] - '0';
                int iSecond = iSecond1 + iSecond2 + iSecond3 + iSecond4;
                // lTime is (iYear * 10000 + iSecond) * 1,000,000 in long arithmetic; for TradeDate
                // 12345678 that is 12,345,678,000,000, well inside the long range.
                long lTime = iYear;
                lTime = lTime * 10000 + iSecond;
                lTime = lTime * 1000 * 1000;

                // Adding the TradeID number fills the last six decimal places, so rows sort by
                // TradeDate first and by TradeID within the same date as long as the number stays
                // below 1,000,000; TradeID 42 with the date above gives 12,345,678,000,042.
                // int.Parse itself accepts surrounding spaces.
                string strTradeId = ret.TradeID;
                strTradeId.Trim();
                int id = int.Parse(strTradeId);
                ret.nDataTime = lTime + id;

                list.Add(ret);
            }

            // Ascending by that key, earliest TradeDate first.
            list.Sort((Trade _t1, Trade _t2) => { return (_t1.nDataTime.CompareTo(_t2.nDataTime)); });

            // When a row of userId was found, it moves to index 0 while the other rows keep their
            // sorted order.
            if (ft != null)
            {
                foreach (Trade t in list)
                {
                    if (t.TradeID == ft.TradeID)
                    {
                        // Changing the list inside the foreach works only because break follows at
                        // once; continuing the loop after Remove or Insert would make the
                        // enumerator throw InvalidOperationException.
                        list.Remove(ft);
                        list.Insert(0, ft);
                        break;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Like the seven-argument QueryPositionTrades but with UserID in the WHERE clause, so only
        /// userID's rows come back, sorted by the same TradeDate and TradeID key with no row moved
        /// to the front.
        /// </summary>
        public List<Trade> QueryPositionTradesByUserId(string investorID, string userID, string instrumentId, CTPDirectionType direction, OffsetFlagType offsetFlag, OffsetFlagType closeday, string today)
        {
            List<Trade> list = new List<Trade>();
            Trade ret = null;

            string sqlday = "";
            // Same closeday rule: OF_CloseToday adds TradingDay equal to today, OF_CloseYesterday
            // adds not equal, and any other value adds nothing.
            switch (closeday)
            {
                case OffsetFlagType.OF_CloseToday:
                    sqlday = @" AND TradingDay='";
                    sqlday += EscapeSql(today);
                    sqlday += "'";
                    break;
                case OffsetFlagType.OF_CloseYesterday:
                    sqlday = @" AND TradingDay<>'";
                    sqlday += EscapeSql(today);
                    sqlday += "'";
                    break;
                default:
                    break;
            }

            string sql = @"SELECT * FROM TPositionTrades WHERE (";
            sql += "InvestorID='";
            sql += EscapeSql(investorID);
            sql += "' AND ";
            sql += "UserID='";
            sql += EscapeSql(userID);
            sql += "' AND ";
            sql += "InstrumentID='";
            sql += EscapeSql(instrumentId);
            sql += "' AND ";
            sql += "Direction='";
            sql += (int)direction;
            sql += "' AND ";
            sql += "OffsetFlag='";
            sql += (int)offsetFlag;
            sql += "' AND ";
            sql += "IsClosed='";
            sql += (int)0;
            sql += "' AND ";
            sql += "IsLoaclOrder='";
            sql += "1'";
            sql += sqlday;
            sql += ") ";

            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ret = new Trade();
                ret.UserID = Convert.ToString(record["UserID"]);
                ret.InvestorID = Convert.ToString(record["InvestorID"]);
                ret.BrokerID = Convert.ToString(record["BrokerID"]);
                ret.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ret.OrderRef = Convert.ToString(record["OrderRef"]);
                ret.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ret.TradeID = Convert.ToString(record["TradeID"]);
                ret.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ret.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ret.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ret.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ret.ClientID = Convert.ToString(record["ClientID"]);
                ret.Price = Convert.ToDouble(record["Price"]);
                ret.Volume = Convert.ToInt32(record["Volume"]);
                ret.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ret.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ret.TradeDate = Convert.ToString(record["TradeDate"]);
                ret.TradeTime = Convert.ToString(record["TradeTime"]);
                ret.TradingDay = Convert.ToString(record["TradingDay"]);
                ret.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ret.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                // Same eight-digit TradeDate key as in QueryPositionTrades: digits 0 to 3 and 4 to
                // 7 form one eight-digit number, scaled by 1,000,000, and the TradeID number is
                // added.
                int iYear = ret.TradeDate[0] - '0';
                iYear *= 1000;
                iYear = iYear + (ret.TradeDate[1] - '0') * 100 + (ret.TradeDate[2] - '0') * 10 + (ret.TradeDate[3] - '0');
                int iSecond1 = (ret.TradeDate[4] - '0') * 1000;
                int iSecond2 = (ret.TradeDate[5] - '0') * 100;
                int iSecond3 = (ret.TradeDate[6] - '0') * 10;
                int iSecond4 = ret.TradeDate[7] - '0';
                int iSecond = iSecond1 + iSecond2 + iSecond3 + iSecond4;
                long lTime = iYear;
                lTime = lTime * 10000 + iSecond;
                lTime = lTime * 1000 * 1000;

                string strTradeId = ret.TradeID;
                strTradeId.Trim();
                int id = int.Parse(strTradeId);
                ret.nDataTime = lTime + id;

                list.Add(ret);
            }

            // Sorted ascending; the caller receives the list in that order.
            list.Sort((Trade _t1, Trade _t2) => { return (_t1.nDataTime.CompareTo(_t2.nDataTime)); });

            return list;
        }

        /// <summary>插入持仓成交信息
        /// </summary>
        /// <param name="pTrade"></param>
        public void InsertTPositionTrades(Trade pTrade)
        {
            // Writes the same 21 columns as InsertTrade, but into TPositionTrades; IsClosed is not
            // among them, although the position queries filter on IsClosed='0'.
            string sql =
              "INSERT INTO [TPositionTrades] (UserID,InvestorID,BrokerID,InstrumentID,OrderRef,ExchangeID,TradeID,Direction,OrderSysID,OffsetFlag,HedgeFlag,ClientID,Price,Volume,TradeType,OrderLocalID,TradeDate,TradeTime,TradingDay,SettlementID,IsLoaclOrder) " +
              "VALUES (@UserID,@InvestorID,@BrokerID,@InstrumentID,@OrderRef,@ExchangeID,@TradeID,@Direction,@OrderSysID,@OffsetFlag,@HedgeFlag,@ClientID,@Price,@Volume,@TradeType,@OrderLocalID,@TradeDate,@TradeTime,@TradingDay,@SettlementID,@IsLoaclOrder)";
            DataBaseParameter[] paramsters =
                                      {
                                          new DataBaseParameter(
                                              "@UserID", pTrade.UserID),
                                          new DataBaseParameter(
                                              "@InvestorID", pTrade.InvestorID),
                                          new DataBaseParameter(
                                              "@BrokerID", pTrade.BrokerID),
                                          new DataBaseParameter(
                                              "@InstrumentID", pTrade.InstrumentID),
                                          new DataBaseParameter(
                                              "@OrderRef", pTrade.OrderRef),
                                          new DataBaseParameter(
                                              "@ExchangeID", pTrade.ExchangeID),                                          
                                          new DataBaseParameter(
                                              "@TradeID", pTrade.TradeID),
                                          new DataBaseParameter(
                                              "@Direction", (int)pTrade.Direction),
                                          new DataBaseParameter(
                                              "@OrderSysID", pTrade.OrderSysID),
                                          new DataBaseParameter(
                                              "@OffsetFlag", (int)pTrade.OffsetFlag), 
                                          new DataBaseParameter(
                                              "@HedgeFlag", (int)pTrade.HedgeFlag),
                                          new DataBaseParameter(
                                              "@ClientID", pTrade.ClientID),
                                          new DataBaseParameter(
                                              "@Price", pTrade.Price),
                                          new DataBaseParameter(
                                              "@Volume", pTrade.Volume),
                                          new DataBaseParameter(
                                              "@TradeType", (int)pTrade.TradeType),
                                          new DataBaseParameter(
                                              "@OrderLocalID", pTrade.OrderLocalID),
                                          new DataBaseParameter(
                                              "@TradeDate", pTrade.TradeDate),
                                          new DataBaseParameter(
                                              "@TradeTime", pTrade.TradeTime),
                                         new DataBaseParameter(
                                             "@TradingDay", pTrade.TradingDay),
                                            new DataBaseParameter(
                                                "@SettlementID", pTrade.SettlementID),
                                            new DataBaseParameter(
                                              "@IsLoaclOrder", pTrade.IsLoaclOrder)
                                      };
          // TradingData.AddPositionDetails is called only after ExecuteScalar returns; an
          // exception from the insert skips it.
          _dataAccess.ExecuteScalar(sql, paramsters);

          TradingData.AddPositionDetails(pTrade);
        }

        /// <summary>查询持仓成交信息
        /// </summary>
        /// <param name="investorID"></param>
        /// <returns></returns>
        public List<Trade> QueryPositionTrades(string investorID, string userID, string tradingday)
        {
            // Returns all TPositionTrades rows for the investor, user and trading day, with no
            // IsLoaclOrder or IsClosed filter and no sorting.
            List<Trade> tlist = new List<Trade>();
            Trade ptrader = null;

            string sql = string.Format("SELECT *FROM TPositionTrades WHERE (InvestorID='{0}' and UserID='{1}'  and TradingDay='{2}')", EscapeSql(investorID), EscapeSql(userID), EscapeSql(tradingday));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                ptrader = new Trade();
                ptrader.UserID = Convert.ToString(record["UserID"]);
                ptrader.InvestorID = Convert.ToString(record["InvestorID"]);
                ptrader.BrokerID = Convert.ToString(record["BrokerID"]);
                ptrader.InstrumentID = Convert.ToString(record["InstrumentID"]);
                ptrader.OrderRef = Convert.ToString(record["OrderRef"]);
                ptrader.ExchangeID = Convert.ToString(record["ExchangeID"]);
                ptrader.TradeID = Convert.ToString(record["TradeID"]);
                ptrader.Direction = (CTPDirectionType)(byte)Convert.ToInt32(record["Direction"]);
                ptrader.OrderSysID = Convert.ToString(record["OrderSysID"]);
                ptrader.OffsetFlag = (OffsetFlagType)(byte)Convert.ToInt32(record["OffsetFlag"]);
                ptrader.HedgeFlag = (HedgeFlagType)(byte)Convert.ToInt32(record["HedgeFlag"]);
                ptrader.ClientID = Convert.ToString(record["ClientID"]);
                ptrader.Price = Convert.ToDouble(record["Price"]);
                ptrader.Volume = Convert.ToInt32(record["Volume"]);
                ptrader.TradeType = (TradeType)(byte)Convert.ToInt32(record["TradeType"]);
                ptrader.OrderLocalID = Convert.ToString(record["OrderLocalID"]);
                ptrader.TradeDate = Convert.ToString(record["TradeDate"]);
                ptrader.TradingDay = Convert.ToString(record["TradingDay"]);
                ptrader.TradeTime = Convert.ToString(record["TradeTime"]);
                ptrader.SettlementID = Convert.ToInt32(record["SettlementID"]);
                ptrader.IsLoaclOrder = Convert.ToInt32(record["IsLoaclOrder"]);

                tlist.Add(ptrader);
            }

            return tlist;
        }

        /// <summary>
        /// Expands the investor's TradeProduct rows into contracts: each row's ProductId is passed
        /// to TradingData.GetContracts and the results are appended in row order.
        /// </summary>
        public List<Contract> QueryTradeProduct(string investorId)
        {
            List<Contract> tlist = new List<Contract>();

            string sql = string.Format("SELECT *FROM TradeProduct WHERE (InvestorId='{0}')", EscapeSql(investorId));
            IDataCollectionBase database = _dataAccess.ExecuteDataTable(sql);

            foreach (IDataRecordBase record in database)
            {
                // The (string) cast throws InvalidCastException when the column holds DBNull or a
                // non-string value, and AddRange throws ArgumentNullException if GetContracts
                // returns null. Contracts are not de-duplicated, so a product listed twice adds
                // its contracts twice.
                List<Contract> con = TradingData.GetContracts((string)(record["ProductId"]));
                tlist.AddRange(con);
            }

            return tlist;
        }

        /// <summary>数据库参数，按 长度(4字节)+类型(1字节)+值 的格式序列化
        /// </summary>
        [Serializable]
        internal class DataBaseParameter : IDataBaseParameter
        {
            /// <summary>
            /// Kept only for the ParameterName property; the serialized name lives in
            /// _parameterNameBuffer.
            /// </summary>
            private string _parameterName;
            /// <summary>
            /// Holds the value as the constructor received it, boxed for value types, so a null
            /// string stays null here even though its serialized value is empty.
            /// </summary>
            private object _parameterValue;
            /// <summary>
            /// Two pieces: [0] is ConvertToBinary's encoding of the name's byte count and [1] the
            /// name itself in UTF-16 little-endian, two bytes per character.
            /// </summary>
            private byte[][] _parameterNameBuffer;
            /// <summary>
            /// Two pieces: [0] is a five-byte header, four length bytes then one type code, and [1]
            /// the value bytes; each constructor fills [1] after Init has allocated the array.
            /// </summary>
            private byte[][] _parameterbuffer;

            /// <summary>
            /// Type code 0 with a one-byte value: Convert.ToByte gives 1 for true and 0 for false.
            /// </summary>
            public DataBaseParameter(string parameterName, bool parameterValue)
            {
                // Init has to run first because it creates _parameterbuffer; assigning index 1
                // before it would hit a null array.
                this.Init(parameterName, parameterValue, 1, 0);
                _parameterbuffer[1] = new byte[] { Convert.ToByte(parameterValue) };
            }

            /// <summary>
            /// Type code 1 with a declared length of 4; the (int) casts in the helper methods above
            /// select this constructor.
            /// </summary>
            public DataBaseParameter(string parameterName, int parameterValue)
            {
                this.Init(parameterName, parameterValue, 4, 1);
                _parameterbuffer[1] = ConvertToBinary.ConvertToBytes(parameterValue);
            }

            /// <summary>
            /// Type code 4 with a declared length of 8.
            /// </summary>
            public DataBaseParameter(string parameterName, double parameterValue)
            {
                this.Init(parameterName, parameterValue, 8, 4);
                _parameterbuffer[1] = ConvertToBinary.ConvertToBytes(parameterValue);
            }

            /// <summary>
            /// Type code 5; a null or empty string gets a zero-length value, so both serialize
            /// identically while ParameterValue still tells them apart.
            /// </summary>
            public DataBaseParameter(string parameterName, string parameterValue)
            {
                // The value bytes are produced before Init because their count is the length Init
                // writes into the header.
                byte[] valueBytes = string.IsNullOrEmpty(parameterValue) ? new byte[0] : ConvertToBinary.ConvertToBytes(parameterValue);
                this.Init(parameterName, parameterValue, valueBytes.Length, 5);
                _parameterbuffer[1] = valueBytes;
            }

            /// <summary>
            /// Type code 6; Guid.ToByteArray always returns 16 bytes, so the header declares 16.
            /// </summary>
            public DataBaseParameter(string parameterName, Guid parameterValue)
            {
                byte[] valueBytes = parameterValue.ToByteArray();
                this.Init(parameterName, parameterValue, valueBytes.Length, 6);
                _parameterbuffer[1] = valueBytes;
            }

            /// <summary>
            /// Type code 7, storing TimeSpan.Ticks, a long; the header declares 8 bytes.
            /// </summary>
            public DataBaseParameter(string parameterName, TimeSpan parameterValue)
            {
                this.Init(parameterName, parameterValue, 8, 7);
                _parameterbuffer[1] = ConvertToBinary.ConvertToBytes(parameterValue.Ticks);
            }

            /// <summary>
            /// Type code 8; the header length is whatever byte count ConvertToBinary produces for
            /// the DateTime.
            /// </summary>
            public DataBaseParameter(string parameterName, DateTime parameterValue)
            {
                byte[] valueBytes = ConvertToBinary.ConvertToBytes(parameterValue);
                this.Init(parameterName, parameterValue, valueBytes.Length, 8);
                _parameterbuffer[1] = valueBytes;
            }

            /// <summary>
            /// Type code 9; the caller's array itself is stored, not a copy, so changing it
            /// afterwards changes what is serialized, and a null array throws
            /// NullReferenceException at parameterValue.Length.
            /// </summary>
            public DataBaseParameter(string parameterName, byte[] parameterValue)
            {
                this.Init(parameterName, parameterValue, parameterValue.Length, 9);
                _parameterbuffer[1] = parameterValue;
            }

            /// <summary>参数名
            /// </summary>
            public string ParameterName
            {
                get { return _parameterName; }
            }

            /// <summary>参数值
            /// </summary>
            public object ParameterValue
            {
                get { return _parameterValue; }
            }

            /// <summary>
            /// Returns the internal array, so a caller can change the name buffers in place.
            /// </summary>
            public byte[][] GetNameBuffer()
            {
                return _parameterNameBuffer;
            }

            /// <summary>
            /// Returns the internal array; the header and value bytes can be changed in place
            /// through it.
            /// </summary>
            public byte[][] GetValueBuffer()
            {
                return _parameterbuffer;
            }

            /// <summary>序列化后的总长度
            /// </summary>
            public int GetLength()
            {
                // Sums all four pieces. For "@Volume" (7 characters, 14 bytes in UTF-16) with an
                // int value, and if ConvertToBinary encodes an int in 4 bytes, the total is 5 + 4
                // + 4 + 14 = 27.
                return _parameterbuffer[0].Length + _parameterbuffer[1].Length + _parameterNameBuffer[0].Length + _parameterNameBuffer[1].Length;
            }

            /// <summary>设置参数名缓冲区和值的头部(长度+类型)
            /// </summary>
            private void Init(string parameterName, object parameterValue, int valueLength, byte valueType)
            {
                // Records the name and raw value, then builds the name buffer and the value
                // header; only the value bytes in index 1 are left for the calling constructor.
                _parameterName = parameterName;
                _parameterValue = parameterValue;

                // Encoding.Unicode is UTF-16 little-endian, so the name's byte count is twice its
                // character count.
                byte[] nameBytes = Encoding.Unicode.GetBytes(parameterName);
                _parameterNameBuffer = new byte[2][];
                _parameterNameBuffer[0] = ConvertToBinary.ConvertToBytes(nameBytes.Length);
                _parameterNameBuffer[1] = nameBytes;

                // valueLength is the size declared by the calling constructor and is not measured
                // here; for the fixed-size types it is the constant passed in.
                byte[] lengthBytes = ConvertToBinary.ConvertToBytes(valueLength);
                _parameterbuffer = new byte[2][];
                // Only the first four bytes of the length encoding are copied, so
                // ConvertToBytes(int) has to return at least four; the type code becomes the fifth
                // byte.
                _parameterbuffer[0] = new byte[] { lengthBytes[0], lengthBytes[1], lengthBytes[2], lengthBytes[3], valueType };
            }
        }
    }
}
