/*
 * Holds process-wide trading state in static fields: the account and investor records, users and
 * their Thrift connections, contracts and products, market data, orders, trades, position details,
 * positions, and margin and commission tables. Load replaces three of these lists with database
 * query results. The other collections are filled through the Add and Update methods here, and
 * because the fields are public they can also be assigned directly. Every lookup is a linear scan
 * over several keys, and the methods differ in whether the first or the last match wins. Contracts
 * are to be loaded before positions and margins, and most instance methods still work on the
 * static collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraZo.CTPInterop;

using GalraZo.DataAccess;
using GalraZo.Utilities;
using GalraZo.Definition.Interface;
using Thrift.Protocol;

namespace GalraZo.Business
{
    //资金
    public class TradingData
    {
        /// <summary>
        /// One shared account instance created at type load, so every reader sees the same object
        /// until the field is reassigned.
        /// </summary>
        public static CThostFtdcTradingAccountField Account = new CThostFtdcTradingAccountField();

        public static List<User> Users = new List<User>();
        /// <summary>
        /// Keyed by the User object itself, so a lookup succeeds only for a key that User's
        /// equality treats as equal to the stored one.
        /// </summary>
        public static Dictionary<User, TProtocol> OnlineUsers = new Dictionary<User, TProtocol>();
        public static List<Contract> ContractCollection = new List<Contract>();
        public static Dictionary<String, String> Products = new Dictionary<String, String>();
        public static List<CThostFtdcDepthMarketDataField> DepthMarketDatas = new List<CThostFtdcDepthMarketDataField>();

        public static CThostFtdcInvestorField Investor = new CThostFtdcInvestorField();
        public static List<CThostFtdcInvestorPositionDetailField> PositionDetails = new List<CThostFtdcInvestorPositionDetailField>();
        public static CThostFtdcSettlementInfoField SettlementInfo = new CThostFtdcSettlementInfoField();
        public static List<CThostFtdcInvestorPositionField> _PositionCtpCollection = new List<CThostFtdcInvestorPositionField>();
        /// <summary>
        /// Not initialized here, so it holds its type's default value until something assigns it.
        /// </summary>
        public static CThostFtdcRspUserLoginField UserLoginField;
        public static CThostFtdcTradingCodeField TradingCodeField = new CThostFtdcTradingCodeField();
        /// <summary>
        /// CombInstrumentID 1_InstrumentID,2_UnderlyingInstrID 3_OptionsType_StrikePrice 4。不会改变
        /// </summary>
        public static Dictionary<String, CMargin> Margins = new Dictionary<String, CMargin>();
        public static Dictionary<String, CThostFtdcInstrumentMarginRateField> InstrumentMarginRates = new Dictionary<String, CThostFtdcInstrumentMarginRateField>();
        /// <summary>
        /// CommId  CommInstrId[0-4]!!
        /// </summary>
        public static Dictionary<String, CThostFtdcInstrumentCommissionRateField> InstrumentCommissions = new Dictionary<String, CThostFtdcInstrumentCommissionRateField>();

        /// <summary>
        /// Subscribed contracts keyed by a string, kept apart from ContractCollection.
        /// </summary>
        public static Dictionary<String, Contract> SubscribCotracts = new Dictionary<String, Contract>(); //订阅合约

        public static List<Trade> _PositionTradeCollection = new List<Trade>();
        public static List<Order> _OrderCollection = new List<Order>();

        public static List<Contract> TradeProducts = new List<Contract>();
        public static List<Position> _PositionCollection = new List<Position>();
        /// <summary>
        /// DeleteTodayOrder removes only from TodayOrders, while GetTodayOrder reads
        /// OrgTodayOrders, so deleting an order here does not hide it from that lookup.
        /// </summary>
        public static List<CThostFtdcOrderField> TodayOrders = new List<CThostFtdcOrderField>();     
        public static List<CThostFtdcOrderField> OrgTodayOrders = new List<CThostFtdcOrderField>();     
        //交易信息
        public static List<CThostFtdcTradeField> TodayTrades = new List<CThostFtdcTradeField>();
        public static List<CThostFtdcTradeField> TodayUserTrades = new List<CThostFtdcTradeField>();
        /// <summary>
        /// CombInstrumentID 1_InstrumentID 2_ProductID 3__hedgeFlag, 4。不会改变
        /// </summary>
        public Dictionary<String, CContractRisk> CContractRisks = new Dictionary<String, CContractRisk>();
        /// <summary>
        /// Shared counter that starts at zero and is not changed anywhere in this class.
        /// </summary>
        public static int OrderRef = 0;

        public TradingData()
        {
        }

        /// <summary>
        /// Per-instance user, unlike the static Users list.
        /// </summary>
        public User _user = new User();

        /// <summary>
        /// Each assignment replaces the whole static list rather than merging into it, so earlier
        /// in-memory additions are lost, and code still holding the old list reference keeps seeing
        /// the old contents.
        /// </summary>
        public static void Load(string investorId, string brokerId)
        {
            TradeProducts = DataBaseHelper.GetInstance().QueryTradeProduct(investorId);

            _OrderCollection = DataBaseHelper.GetInstance().QueryOrders(investorId);

            _PositionTradeCollection = DataBaseHelper.GetInstance().QueryPositionTrades(investorId);
        }

        public static User GetUser(string userId)
        {
            // LastOrDefault means that when several users share a UserID, the one added most
            // recently wins; with no match the default value is returned.
            return Users.Where(o => o.UserID == userId).LastOrDefault();
        }

        public static void AddPositionDetails(Trade trade)
        {
            // Builds a position detail from one trade. InvestorID is taken from trade.UserID, not
            // trade.InvestorID, which is the key UpdatePositionDetails and DeletePositionDetails
            // match on.
            CThostFtdcInvestorPositionDetailField details = new CThostFtdcInvestorPositionDetailField();
            details.InstrumentID = trade.InstrumentID;
            details.BrokerID = trade.BrokerID;
            details.InvestorID = trade.UserID;
            details.HedgeFlag = trade.HedgeFlag;
            details.Direction = trade.Direction;
            // OpenDate and TradingDay both come from the trade's trading day.
            details.OpenDate = trade.TradingDay;
            details.TradeID = trade.TradeID;
            details.Volume = trade.Volume;
            details.OpenPrice = trade.Price;
            details.TradingDay = trade.TradingDay;
            details.TradeType = trade.TradeType;

            // The combination ID and all profit, margin, settlement and close fields start at zero
            // or empty and are not computed here.
            details.CombInstrumentID = "";
            details.ExchangeID = trade.ExchangeID;
            details.CloseProfitByDate = 0;
            details.CloseProfitByTrade = 0;
            details.PositionProfitByDate = 0;
            details.PositionProfitByTrade = 0;
            details.Margin = 0;
            details.ExchMargin = 0;
            details.MarginRateByMoney = 0;
            details.MarginRateByVolume = 0;
            details.LastSettlementPrice = 0;
            details.SettlementPrice = 0;
            details.CloseVolume = 0;
            details.CloseAmount = 0;

            // Appended without a duplicate check, so calling this twice for one trade leaves two
            // details, and DeletePositionDetails removes only one per call.
            PositionDetails.Add(details);
        }

        public static void UpdatePositionDetails(Trade trade, String userId)
        {
            // The search uses trade.UserID, but the record is then re-keyed to the userId
            // argument. When the match has a non-empty InvestorID, the old entry is removed and a
            // detail carrying the new owner, volume and price is appended, so it moves to the end
            // of the list.
            CThostFtdcInvestorPositionDetailField details = PositionDetails.Where(o => o.InvestorID == trade.UserID && o.TradeID == trade.TradeID && o.TradingDay == trade.TradingDay).LastOrDefault();
            if (details.InvestorID != null && details.InvestorID != "")
            {
                DeletePositionDetails(details.InvestorID, details.TradeID, details.TradingDay);
                details.InvestorID = userId;
                details.Volume = trade.Volume;
                details.OpenPrice = trade.Price;
                PositionDetails.Add(details);
            }
        }

        public static void DeletePositionDetails(String userID, String tradeID, String tradingDay)
        {
            // Removes only the first detail that matches all three keys.
            foreach (CThostFtdcInvestorPositionDetailField o in PositionDetails)
            {
                if (o.InvestorID == userID && o.TradeID == tradeID && o.TradingDay == tradingDay)
                {
                    PositionDetails.Remove(o);
                    // The break is required because removing from a List and then continuing its
                    // foreach would throw InvalidOperationException.
                    break;
                }
            }
        }

        public static Contract GetContract(String instrumentId)
        {
            Contract contract = null;
            // No break, so if several contracts share an InstrumentID the last one in the list is
            // returned; with no match the result is null.
            foreach (Contract o in ContractCollection)
            {
                if (o.InstrumentID == instrumentId)
                    contract = o;
            }

            return contract;
        }

        public static List<Contract> GetContracts(String productId)
        {
            // Always returns a new list, which is empty rather than null when no contract has that
            // ProductID.
            List<Contract> contracts = new List<Contract>();
            foreach (Contract o in ContractCollection)
            {
                if (o.ProductID == productId)
                    contracts.Add(o);
            }

            return contracts;
        }

        //注意加载顺序。在加载头寸前
        public static void AddContract(Contract pContract)
        {
            ContractCollection.Add(pContract);
        }

        public static void UpdateContract(CThostFtdcInstrumentField pInstrument)
        {
            // Acts as an upsert: an existing contract is updated in place, otherwise a new one is
            // created and appended before its fields are copied.
            Contract contract = GetContract(pInstrument.InstrumentID);
            if (contract == null)
            {
                contract = new Contract(pInstrument.InstrumentID);
                ContractCollection.Add(contract);
            }

            if (contract != null)
            {
                contract.InstrumentID = pInstrument.InstrumentID;
                contract.ExchangeID = pInstrument.ExchangeID;
                contract.InstrumentName = pInstrument.InstrumentName;
                contract.ExchangeInstID = pInstrument.ExchangeInstID;
                contract.ProductID = pInstrument.ProductID;
                contract.ProductClass = pInstrument.ProductClass;
                contract.DeliveryYear = pInstrument.DeliveryYear;
                contract.DeliveryMonth = pInstrument.DeliveryMonth;
                // Both LongMarginRatioByMoney and LongMarginRatio receive
                // pInstrument.LongMarginRatio, and the short side is handled the same way below.
                contract.LongMarginRatioByMoney = pInstrument.LongMarginRatio;
                contract.ShortMarginRatioByMoney = pInstrument.ShortMarginRatio;
                contract.MaxMarketOrderVolume = pInstrument.MaxMarketOrderVolume;
                contract.MinMarketOrderVolume = pInstrument.MinMarketOrderVolume;
                contract.MaxLimitOrderVolume = pInstrument.MaxLimitOrderVolume;
                contract.MinLimitOrderVolume = pInstrument.MinLimitOrderVolume;
                contract.VolumeMultiple = pInstrument.VolumeMultiple;
                contract.PriceTick = pInstrument.PriceTick;
                contract.CreateDate = pInstrument.CreateDate;
                contract.OpenDate = pInstrument.OpenDate;
                contract.ExpireDate = pInstrument.ExpireDate;
                contract.StartDelivDate = pInstrument.StartDelivDate;
                contract.EndDelivDate = pInstrument.EndDelivDate;
                contract.InstLifePhase = pInstrument.InstLifePhase;
                contract.IsTrading = pInstrument.IsTrading;
                contract.PositionType = pInstrument.PositionType;
                contract.PositionDateType = pInstrument.PositionDateType;
                contract.LongMarginRatio = pInstrument.LongMarginRatio;
                contract.ShortMarginRatio = pInstrument.ShortMarginRatio;
                contract.MaxMarginSideAlgorithm = pInstrument.MaxMarginSideAlgorithm;
                contract.UnderlyingInstrID = pInstrument.UnderlyingInstrID;
                contract.StrikePrice = pInstrument.StrikePrice;
                contract.OptionsType = pInstrument.OptionsType;
                contract.UnderlyingMultiple = pInstrument.UnderlyingMultiple;
                contract.CombinationType = pInstrument.CombinationType;
            }

            // Key and value are both ProductID, so the dictionary works as a set of known
            // products; a repeated product simply overwrites itself.
            Products[pInstrument.ProductID] = pInstrument.ProductID;
        }

        public static void DeleteTodayOrder(String ordersysid, String orderref, String today)
        {
            // temp becomes true only after a full pass finds no match. Each removal breaks out of
            // the foreach, because the list just changed, and the scan starts again. Example: [A,
            // B, C] with B and C matching takes three passes: the first removes B, the second
            // removes C, and the third finds nothing and ends. Every matching order is removed,
            // not only the first.
            bool temp = false;
                if (TodayOrders.Count() == 0)
                    return;
                while (!temp)
                {
                    if (TodayOrders.Count() == 0)
                        return;

                    foreach (CThostFtdcOrderField o in TodayOrders)
                    {
                        // A list being enumerated is not empty, so this check does not fire; the
                        // empty case is caught at the top of the while loop.
                        if (TodayOrders.Count() == 0)
                        {
                            break;
                        }

                        if (o.OrderSysID == ordersysid && o.OrderRef == orderref && o.TradingDay == today)
                        {
                            TodayOrders.Remove(o);
                            temp = false;
                            break;
                        }
                        temp = true;
                    }
                }
        }

        /// <summary>
        /// Searches OrgTodayOrders, not TodayOrders, and returns every match in a new list that is
        /// empty when none is found.
        /// </summary>
        public static List<CThostFtdcOrderField> GetTodayOrder(String ordersysid, String orderref, String today)
        {
            List<CThostFtdcOrderField> orders = new List<CThostFtdcOrderField>();
            foreach (CThostFtdcOrderField o in OrgTodayOrders)
            {
                if (o.OrderSysID == ordersysid && o.OrderRef == orderref && o.TradingDay == today)
                {
                    orders.Add(o);
                }
            }

            return orders;
        }

        /// <summary>
        /// Returns the first order matching the reference, exchange order ID and trading day, or
        /// null when none matches.
        /// </summary>
        public static Order GetOrder(String orderRef, String orderSysId, String tradingDay)
        {
            Order order = null;
            foreach (Order o in _OrderCollection)
            {
                if (o.OrderRef == orderRef && o.OrderSysID == orderSysId && o.TradingDay == tradingDay)
                {
                    order = o;
                    break;
                }
            }

            return order;
        }

        /// <summary>
        /// Same search as the overload above, but keyed by session ID instead of the exchange order
        /// ID.
        /// </summary>
        public static Order GetOrder(String orderRef, int sessionId, String tradingDay)
        {
            Order order = null;
            foreach (Order o in _OrderCollection)
            {
                if (o.OrderRef == orderRef && o.SessionID == sessionId && o.TradingDay == tradingDay)
                {
                    order = o;
                    break;
                }
            }

            return order;
        }

        /// <summary>
        /// Any status other than AllTraded and Canceled counts, so every unfinished order for the
        /// trading day is included. The result is a new list, and removing from it leaves
        /// _OrderCollection unchanged.
        /// </summary>
        public static List<Order> GetSuspendedOrders(String tradingDay)
        {
            return new List<Order>(
                _OrderCollection.Where(o => (o.TradingDay == tradingDay && !(o.OrderStatus == CTPOrderStatusType.AllTraded) && !(o.OrderStatus == CTPOrderStatusType.Canceled)))
                );
        }

        public static void AddOrder(Order pOrder)
        {
            // Appends without a duplicate check, so the GetOrder overloads return whichever
            // matching order was added first.
            _OrderCollection.Add(pOrder);
        }

        /// <summary>
        /// Returns the first trade matching user, trade ID and trading day, or null when none
        /// matches; the investor is not compared.
        /// </summary>
        public static Trade GetPositionTrade(String userId, String tradeId, String tradingDay)
        {
            foreach (Trade pTrade in _PositionTradeCollection)
            {
                if (pTrade.UserID == userId && pTrade.TradeID == tradeId && pTrade.TradingDay == tradingDay) return pTrade;
            }
            return null;
        }

        public static Trade QueryPositionTradeById(String investorId, String userId, String tradeID, String tradingDay)
        {
            foreach (Trade pTrade in _PositionTradeCollection)
            {
                if (pTrade.InvestorID == investorId && pTrade.UserID == userId && pTrade.TradeID == tradeID && pTrade.TradingDay == tradingDay) return pTrade;
            }
            return null;
        }

        /// <summary>
        /// Keys on the order's exchange ID. When one order filled in several trades, only the first
        /// trade in the list is returned.
        /// </summary>
        public static Trade GetPositionTradeBySysId(String investorId, String userId, String orderSysId, String tradingDay)
        {
            foreach (Trade pTrade in _PositionTradeCollection)
            {
                if (pTrade.InvestorID == investorId && pTrade.UserID == userId && pTrade.OrderSysID == orderSysId && pTrade.TradingDay == tradingDay) return pTrade;
            }
            return null;
        }

        /// <summary>
        /// Matches on the same four keys as QueryPositionTradeById, so both return the same trade.
        /// </summary>
        public static Trade GetPositionTradeByTradeId(String investorId, String userId, String tradeId, String tradingDay)
        {
            foreach (Trade pTrade in _PositionTradeCollection)
            {
                if (pTrade.InvestorID == investorId && pTrade.UserID == userId && pTrade.TradeID == tradeId && pTrade.TradingDay == tradingDay) return pTrade;
            }
            return null;
        }


        /// <summary>
        /// Matches on the same keys as GetPositionTrade, so both return the same trade.
        /// </summary>
        public static Trade GetPositionTradeByTradingday(String userId, String tradeId, String tradingDay)
        {
            foreach (Trade pTrade in _PositionTradeCollection)
            {
                if (pTrade.UserID == userId && pTrade.TradeID == tradeId && pTrade.TradingDay == tradingDay) return pTrade;
            }
            return null;
        }
        

        //根据当前用户的资金账户查找该用户的汇报成交
        public static List<Trade> QueryPositionTrades(String investorID, String userID)
        {
            // Copying into a new list means callers can change the result without touching
            // _PositionTradeCollection.
            return new List<Trade>(
                _PositionTradeCollection.Where(o => (o.InvestorID == investorID && o.UserID == userID))
                );
        }

        /// <summary>
        /// An instance method that writes to the static list, so every TradingData instance shares
        /// the result.
        /// </summary>
        public void AddPositionTrade(Trade pTrade)
        {
            _PositionTradeCollection.Add(pTrade);
            //系统启动时通过查找资金账户持仓时修改头寸，这里不需要修改头寸!!!
        }

        public Position GetPosition(String userId, String instrumentId, CTPDirectionType direct, HedgeFlagType hedgeFlag)
        {
            // Returns the first position matching user, instrument, direction and hedge flag, or
            // null when none matches.
            foreach (Position pos in _PositionCollection)
            {
                if (pos.UserID == userId && pos.Direction == direct && pos.InstrumentId == instrumentId && pos.HedgeFlag == hedgeFlag)
                {
                    return pos;
                }
            }

            return null;
        }

        //注意加载顺序。在加载头寸和合约后
        public void AddPosition(Position pPosition)
        {
            // No duplicate check, so a second position with the same four keys is stored but never
            // returned by GetPosition.
            _PositionCollection.Add(pPosition);
        }

        public CMargin GetMargin(String instrument)
        {
            // Scans the values and compares InstrumentID rather than indexing by key, so it also
            // finds margins stored under another key, such as the combined keys described on
            // Margins.
            foreach (CMargin margin in Margins.Values)
            {
                if (margin.InstrumentID == instrument)
                {
                    return margin;
                }
            }

            return null;
        }

        //注意加载顺序。在加载合约
        public void AddMarginr(CMargin pMargin)
        {
            // The indexer overwrites any existing margin with the same InstrumentID instead of
            // throwing as Dictionary.Add would.
            Margins[pMargin.InstrumentID] = pMargin;
        }

        /// <summary>
        /// Reads the per-instance CContractRisks, so results depend on which TradingData instance
        /// is used, and every entry's Contract must be non-null for the comparison to run.
        /// </summary>
        public CContractRisk GetContractRisk(String instrumentId)
        {
            foreach (CContractRisk margin in CContractRisks.Values)
            {
                if (margin.Contract.InstrumentID == instrumentId)
                    return margin;
            }
            return null;
        }
    }
}
