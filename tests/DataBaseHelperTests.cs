using System.Collections.Generic;
using System.Linq;
using GalraZo.Business;
using GalraZo.CTPInterop;
using GalraZo.DataAccess;
using GalraZo.Definition.Interface;
using Xunit;

namespace GalraZo.Tests
{
    /// <summary>
    /// DataBaseHelper's jobs, through SqlDataAccess, DBFacade and SqlClient, against the stand-in.
    /// </summary>
    public class DataBaseHelperTests
    {
        /// <summary>
        /// The enums are cast from their character codes. Buy and Sell differ only in direction, so
        /// the closing queries can be checked for a direction filter. Hedge differs from
        /// Speculation, so a margin lookup can be made with a flag that has no row.
        /// </summary>
        private static readonly CTPDirectionType Buy = (CTPDirectionType)'0';
        private static readonly CTPDirectionType Sell = (CTPDirectionType)'1';
        private static readonly OffsetFlagType Open = (OffsetFlagType)'0';
        private static readonly HedgeFlagType Speculation = (HedgeFlagType)'1';
        private static readonly HedgeFlagType Hedge = (HedgeFlagType)'3';

        private readonly DataBaseHelper _db = DataBaseHelper.GetInstance();

        /// <summary>
        /// Every field is set, so inserts never meet a null. Only the user, the trade id and the
        /// two days vary. OrderSysID and OrderLocalID come from the trade id: trade 302 gives
        /// sys302 and L302, and the lookup by order system id finds the lot by that value.
        /// </summary>
        private static Trade Lot(string userId, string tradeId, string tradeDate, string tradingDay)
        {
            return new Trade
            {
                UserID = userId, InvestorID = "inv1", BrokerID = "9999", InstrumentID = "cu2601", OrderRef = "1", ExchangeID = "SHFE",
                TradeID = tradeId, Direction = Buy, OrderSysID = "sys" + tradeId, OffsetFlag = Open, HedgeFlag = Speculation,
                ClientID = "c1", Price = 70000, Volume = 2, TradeType = (TradeType)'0', OrderLocalID = "L" + tradeId,
                TradeDate = tradeDate, TradeTime = "09:30:00", TradingDay = tradingDay, SettlementID = 1, IsLoaclOrder = 1,
                ClosedTradeId = "", ClosedTradePrice = 0, CloseTradingDay = "", ClosedTradeUserId = ""
            };
        }

        /// <summary>
        /// An order of 4 lots at 70000. Its offset '0' and hedge '1' sit in the first byte of
        /// five-byte flag arrays, and the orders test reads those first bytes back.
        /// </summary>
        private static CThostFtdcOrderField OrderField(string orderRef, string tradingDay)
        {
            return new CThostFtdcOrderField
            {
                BrokerID = "9999", InvestorID = "inv1", InstrumentID = "cu2601", ExchangeID = "SHFE", OrderRef = orderRef, SessionID = 5,
                UserID = "u1", OrderPriceType = (OrderPriceType)'2', Direction = Buy, CombOffsetFlag = new byte[] { (byte)'0', 0, 0, 0, 0 },
                CombHedgeFlag = new byte[] { (byte)'1', 0, 0, 0, 0 }, LimitPrice = 70000, TradingDay = tradingDay, OrderStatus = (CTPOrderStatusType)'3',
                OrderType = CTPOrderType.ORDT_Normal, VolumeTotalOriginal = 4, VolumeTotal = 4
            };
        }

        [Fact]
        public void Contracts_InsertGetAndDelete()
        {
            // The contract's Chinese name must come back unchanged after the round trip.
            // DeleteContract takes no filter, so the table is expected to end empty.
            StandIn.Empty("TContract");
            _db.InsertContract(new CThostFtdcInstrumentField
            {
                InstrumentID = "cu2601", ExchangeID = "SHFE", InstrumentName = "沪铜2601", ProductID = "cu", ProductClass = (ProductClassType)'1',
                DeliveryYear = 2026, DeliveryMonth = 1, VolumeMultiple = 5, PriceTick = 10, ExpireDate = "20260115", IsTrading = true,
                CreateDate = "", OpenDate = "", StartDelivDate = "", EndDelivDate = "", UnderlyingInstrID = ""
            });

            // GetContract returns a dictionary keyed by instrument id.
            Contract contract = _db.GetContract()["cu2601"];
            Assert.Equal("沪铜2601", contract.InstrumentName);
            Assert.Equal((ProductClassType)'1', contract.ProductClass);
            Assert.Equal(5, contract.VolumeMultiple);
            Assert.Equal(10, contract.PriceTick);
            Assert.True(contract.IsTrading);

            _db.DeleteContract();
            Assert.Empty(_db.GetContract());
        }

        [Fact]
        public void Commission_InsertUpdateAndQuery_WithAQuoteInTheInvestorId()
        {
            // The investor id contains a single quote, and every insert, update and query below
            // must carry it as data and find the rows again.
            StandIn.Empty("AccountCommission");
            CThostFtdcInstrumentCommissionRateField rate = new CThostFtdcInstrumentCommissionRateField
            {
                InvestorID = "O'Neil", BrokerID = "9999", InstrumentID = "cu2601", OpenRatioByMoney = 0.00005, CloseTodayRatioByVolume = 3
            };
            _db.InsertCommission(rate);
            // One rate object is inserted twice under two instruments and then updated while it
            // holds al2601. Only al2601 should get the new ratio 0.0001, and cu2601 keeps 0.00005.
            rate.InstrumentID = "al2601";
            _db.InsertCommission(rate);
            rate.OpenRatioByMoney = 0.0001;
            _db.UpdateCommission(rate);

            // Assert.Equal compares sequences in order, so the query is expected to return cu2601
            // before al2601.
            Assert.Equal(new[] { "cu2601", "al2601" }, _db.QueryCommission("O'Neil", "9999").Select(c => c.InstrumentID));
            Assert.Equal(0.00005, _db.QueryCommission("O'Neil", "9999", "cu2601").OpenRatioByMoney);
            CThostFtdcInstrumentCommissionRateField updated = _db.QueryCommission("O'Neil", "9999", "al2601");
            Assert.Equal(0.0001, updated.OpenRatioByMoney);
            Assert.Equal(3, updated.CloseTodayRatioByVolume);
            // A missing instrument gives a record whose InstrumentID is null, not a null result.
            Assert.Null(_db.QueryCommission("O'Neil", "9999", "zn2601").InstrumentID);
        }

        [Fact]
        public void Margin_InsertUpdateAndQueryByHedgeFlag()
        {
            // The update raises the long ratio from 0.1 to 0.12. A lookup with the Hedge flag,
            // which has no row, gives an empty record.
            StandIn.Empty("AccountMargin");
            CThostFtdcInstrumentMarginRateField margin = new CThostFtdcInstrumentMarginRateField
            {
                InvestorID = "inv1", BrokerID = "9999", InstrumentID = "cu2601", HedgeFlag = Speculation, LongMarginRatioByMoney = 0.1
            };
            _db.InsertMargin(margin);
            margin.LongMarginRatioByMoney = 0.12;
            _db.UpdateMargin(margin);

            Assert.Equal(Speculation, _db.QueryMargin("inv1", "9999").Single().HedgeFlag);
            Assert.Equal(0.12, _db.QueryMargin("inv1", "9999", "cu2601", Speculation).LongMarginRatioByMoney);
            Assert.Null(_db.QueryMargin("inv1", "9999", "cu2601", Hedge).InstrumentID);
        }

        [Fact]
        public void Users_AndAccounts_WithTheirLastBalance()
        {
            StandIn.Empty("Accounts", "LastAccountSummaries");
            SqlDataAccess access = SqlDataAccess.GetInstance();
            // Raw SQL sets up an investor row (type 0, no parent) and a trader row (type 1, parent
            // inv1), and a balance row for the trader only.
            access.ExecuteNonQuery("INSERT INTO Accounts (ClientID, ParentClientID, ClientType, ClientName, ClientPW, BroketID) VALUES ('inv1', '', 0, 'Investor', 'pw0', '9999')");
            access.ExecuteNonQuery("INSERT INTO Accounts (ClientID, ParentClientID, ClientType, ClientName, ClientPW, BroketID) VALUES ('u1', 'inv1', 1, 'Trader', 'pw1', '9999')");
            access.ExecuteNonQuery("INSERT INTO LastAccountSummaries (ClientID, BalanceCF) VALUES ('u1', 250000.5)");

            // The investor's InvestorId is its own ClientID and its UserID is empty. The trader's
            // InvestorId is its parent and its UserID is its ClientID. The trader's 250000.5
            // balance shows up as PreAvailable here, and later as the user's and the account's
            // PreBalance.
            List<User> users = _db.QueryUser();
            User investor = users.Single(u => u.ClientType == 0);
            Assert.Equal("inv1", investor.InvestorId);
            Assert.Equal("", investor.UserID);
            User trader = users.Single(u => u.ClientType == 1);
            Assert.Equal("inv1", trader.InvestorId);
            Assert.Equal("u1", trader.UserID);
            Assert.Equal("pw1", trader.InvesPwd);
            Assert.Equal(250000.5, trader.PreAvailable);

            User one = _db.QueryUser("u1", "9999");
            Assert.Equal("Trader", one.UserName);
            Assert.Equal(250000.5, one.PreBalance);
            // The same user under another broker id finds nothing, and the result carries a null
            // UserID.
            Assert.Null(_db.QueryUser("u1", "8888").UserID);

            Account account = _db.QueryAccount("u1", "9999");
            Assert.Equal("u1", account.AccoutId);
            Assert.Equal(250000.5, account.PreBalance);
        }

        [Fact]
        public void Orders_InsertUpdateAndQuery()
        {
            StandIn.Empty("TOrders");
            // The update changes status, traded volume and exchange order id, the fields read back
            // below. The flag arrays must come back with their first bytes as inserted, and
            // SessionID as 5.
            CThostFtdcOrderField order = OrderField("11", StandIn.Today);
            _db.InsertOrder(order, "u1", 5, 1);
            order.OrderStatus = CTPOrderStatusType.AllTraded;
            order.VolumeTraded = 4;
            order.OrderSysID = "S11";
            _db.UpdateOrder(order, "u1", 0);

            Order stored = _db.QueryOrders("inv1").Single();
            Assert.Equal(CTPOrderStatusType.AllTraded, stored.OrderStatus);
            Assert.Equal(4, stored.VolumeTraded);
            Assert.Equal("S11", stored.OrderSysID);
            Assert.Equal((byte)'0', stored.CombOffsetFlag[0]);
            Assert.Equal((byte)'1', stored.CombHedgeFlag[0]);
            Assert.Equal(5, stored.SessionID);
        }

        [Fact]
        public void QueryOrders_KeepsLocalOrdersOfTheLastTwoDaysOnly()
        {
            StandIn.Empty("TOrders");
            // Orders from today and from two days ago, inserted with last argument 1, are kept.
            // The one from three days ago falls outside the window, and today's order inserted
            // with 0 is left out too, leaving refs 1 and 2. OrderBy makes the check independent of
            // the query's row order.
            _db.InsertOrder(OrderField("1", StandIn.Today), "u1", 5, 1);
            _db.InsertOrder(OrderField("2", StandIn.DaysAgo(2)), "u1", 5, 1);
            _db.InsertOrder(OrderField("3", StandIn.DaysAgo(3)), "u1", 5, 1);
            _db.InsertOrder(OrderField("4", StandIn.Today), "u1", 5, 0);

            Assert.Equal(new[] { "1", "2" }, _db.QueryOrders("inv1").Select(o => o.OrderRef).OrderBy(r => r));
        }

        [Fact]
        public void Positions_InsertUpdateAndQuery()
        {
            StandIn.Empty("TUserPositions");
            // A sell position of 3 is updated to 1 with a settlement price. The read expects
            // TodayPosition to equal the new volume and Margin to keep 21000.
            Position position = new Position("cu2601", Sell)
            {
                UserID = "u1", InvestorID = "inv1", BrokerID = "9999", ExchangeID = "SHFE", HedgeFlag = Speculation, Volume = 3, OpenPrice = 70000, Margin = 21000
            };
            _db.InsertPosition(position);
            position.Volume = 1;
            position.SettlementPrice = 70500;
            _db.UpdatePosition(position);

            Position stored = _db.QueryPositions("inv1").Single();
            Assert.Equal(Sell, stored.Direction);
            Assert.Equal(1, stored.Volume);
            Assert.Equal(1, stored.TodayPosition);
            Assert.Equal(70500, stored.SettlementPrice);
            Assert.Equal(21000, stored.Margin);
        }

        [Fact]
        public void Trades_InsertAndQueryByUser()
        {
            StandIn.Empty("TTrades");
            // Two trades for u1, the second not local (IsLoaclOrder 0). QueryTraders returns only
            // the local one. QueryInvestorTradersByUserId returns both, keyed by investor id,
            // trade id and trading day joined, such as "inv1" + "102" + today.
            _db.InsertTrade(Lot("u1", "101", StandIn.Today, StandIn.Today));
            Trade remote = Lot("u1", "102", StandIn.Today, StandIn.Today);
            remote.IsLoaclOrder = 0;
            _db.InsertTrade(remote);

            Assert.Equal("101", _db.QueryTraders("u1").Single().TradeID);
            Dictionary<string, Trade> all = _db.QueryInvestorTradersByUserId("u1");
            Assert.Equal(2, all.Count);
            Assert.Equal(70000, all["inv1102" + StandIn.Today].Price);
        }

        [Fact]
        public void TodayUserOrders_InsertFromATradeQueryAndDelete()
        {
            StandIn.Empty("TTodayUserOrder");
            // The stored order is built from this trade. The asserts expect it as all traded and
            // normal, with price type '2', the trade's price as limit, its volume as traded volume
            // and the second argument 9 as session id.
            CThostFtdcTradeField trade = new CThostFtdcTradeField
            {
                BrokerID = "9999", InvestorID = "inv1", InstrumentID = "cu2601", ExchangeID = "SHFE", OrderRef = "7", UserID = "u1",
                Direction = Buy, OffsetFlag = Open, HedgeFlag = Speculation, Price = 70100, Volume = 2, TradeTime = "10:00:00",
                TradingDay = StandIn.Today, OrderSysID = "S7"
            };
            _db.InsertTodayUserOrder(trade, 9);

            CThostFtdcOrderField order = _db.QueryTodayUserOrder("inv1", "u1").Single();
            Assert.Equal(CTPOrderStatusType.AllTraded, order.OrderStatus);
            Assert.Equal(CTPOrderType.ORDT_Normal, order.OrderType);
            Assert.Equal((OrderPriceType)'2', order.OrderPriceType);
            Assert.Equal(70100, order.LimitPrice);
            Assert.Equal(2, order.VolumeTraded);
            Assert.Equal(9, order.SessionID);

            _db.DeleteTodayUserOrder("inv1", "u1");
            Assert.Empty(_db.QueryTodayUserOrder("inv1", "u1"));
        }

        [Fact]
        public void TodayUserTrades_QueuedInsertQueryAndDelete()
        {
            StandIn.Empty("TTodayUserTrade");
            // Both trades are stored under u2, the second argument, not the Lot's u1. The update
            // of 202 to volume 5 is awaited through StandIn.Eventually before any other read.
            TradingData.PositionDetails.Clear();
            Trade trade = Lot("u1", "201", StandIn.Today, StandIn.Today);
            trade.ClosedTradeId = "101";
            trade.ClosedTradeVolume = 1;
            _db.InsertTodayUserTrade(trade, "u2", 1);
            Trade other = Lot("u1", "202", StandIn.Today, StandIn.Today);
            _db.InsertTodayUserTrade(other, "u2", 2);
            _db.UpdateTodayUserTrade(other, "u2", 5);
            Assert.True(StandIn.Eventually(() => _db.QueryTodayUserTrade("inv1", "u2").Any(t => t.TradeID == "202" && t.Volume == 5)));

            Trade stored = _db.QueryTodayUserTrade("inv1", "u2", StandIn.Today).Single(t => t.TradeID == "201");
            Assert.Equal(1, stored.Volume);
            Assert.Equal("101", stored.ClosedTradeId);
            // A trading day with no trades gives an empty list.
            Assert.Empty(_db.QueryTodayUserTrade("inv1", "u2", StandIn.DaysAgo(1)));

            // A detail for trade 201 is added in memory so the delete can be seen to drop it from
            // PositionDetails along with the row. The call without arguments then empties the
            // table.
            TradingData.AddPositionDetails(Lot("u2", "201", StandIn.Today, StandIn.Today));
            _db.DeleteTodayUserTrade("u2", "201", StandIn.Today);
            Assert.Equal("202", _db.QueryTodayUserTrade("inv1", "u2").Single().TradeID);
            Assert.Empty(TradingData.PositionDetails);

            _db.DeleteTodayUserTrade();
            Assert.Empty(_db.QueryTodayUserTrade("inv1", "u2"));
        }

        [Fact]
        public void PositionLots_InsertAddsTheDetail_AndTheSingleLotLookupsFindIt()
        {
            StandIn.Empty("TPositionTrades");
            TradingData.PositionDetails.Clear();
            // Each insert also appends to TradingData.PositionDetails, in insertion order, which
            // is why that list is cleared first.
            _db.InsertTPositionTrades(Lot("u1", "301", StandIn.Today, StandIn.Today));
            _db.InsertTPositionTrades(Lot("u1", "302", StandIn.Today, StandIn.Today));

            Assert.Equal(new[] { "301", "302" }, TradingData.PositionDetails.Select(d => d.TradeID));
            Trade found = _db.QueryPositionTrade("u1", "301");
            Assert.Equal("sys301", found.OrderSysID);
            Assert.Equal(StandIn.Today, found.TradingDay);
            // Misses differ by overload. The user and trade id form gives a record with a null
            // TradeID. The forms with a trading day, by direction or by trade id give null.
            Assert.Null(_db.QueryPositionTrade("u1", "999").TradeID);
            Assert.Equal(StandIn.Today, _db.QueryPositionTrade("u1", "301", StandIn.Today).TradingDay);
            Assert.Null(_db.QueryPositionTrade("u1", "301", StandIn.DaysAgo(1)));
            // This lookup finds 301 for u9, who owns no lots, so it does not limit itself to the
            // given user's lots.
            Assert.Equal("301", _db.QueryPositionTrade("inv1", "u9", "cu2601", Buy, Open).TradeID);
            Assert.Null(_db.QueryPositionTrade("inv1", "u9", "cu2601", Sell, Open));
            found = _db.QueryPositionTradeById("inv1", "302", StandIn.Today);
            Assert.Equal("u1", found.UserID);
            Assert.Equal(StandIn.Today, found.TradingDay);
            Assert.Null(_db.QueryPositionTradeById("inv2", "302", StandIn.Today));
            found = _db.QueryPositionTradeByOrderSysId("inv1", "u1", "sys302", StandIn.Today);
            Assert.Equal("302", found.TradeID);
            Assert.Equal(StandIn.Today, found.TradingDay);
        }

        [Fact]
        public void PositionLots_Lists()
        {
            StandIn.Empty("TPositionTrades");
            // Lots: 401 local for u1 today, 402 for u2 yesterday, and 403 not local for u1 today.
            // QueryPositionTrades(inv1) returns two of the three. The user-only forms give 401
            // alone, leaving out remote 403. The forms with a trading day or a broker id count 2
            // for u1, so they include it. Broker 8888 has none.
            _db.InsertTPositionTrades(Lot("u1", "401", StandIn.Today, StandIn.Today));
            _db.InsertTPositionTrades(Lot("u2", "402", StandIn.DaysAgo(1), StandIn.DaysAgo(1)));
            Trade remote = Lot("u1", "403", StandIn.Today, StandIn.Today);
            remote.IsLoaclOrder = 0;
            _db.InsertTPositionTrades(remote);

            Assert.Equal(2, _db.QueryPositionTrades("inv1").Count);
            Assert.Equal("401", _db.QueryPositionTrades("inv1", "u1").Single().TradeID);
            Assert.Equal(2, _db.QueryPositionTrades("inv1", "u1", StandIn.Today).Count);
            Assert.Equal("401", _db.QueryPositionTradesByUserId("u1").Single().TradeID);
            Assert.Equal(2, _db.QueryPositionTradesByUserId("u1", "9999").Count);
            Assert.Empty(_db.QueryPositionTradesByUserId("u1", "8888"));
        }

        [Fact]
        public void PositionLots_UpdateClosesAndReassignsTheLot_AndDeleteDropsItAndItsDetail()
        {
            StandIn.Empty("TPositionTrades");
            TradingData.PositionDetails.Clear();
            Trade lot = Lot("u1", "501", StandIn.Today, StandIn.Today);
            _db.InsertTPositionTrades(lot);
            // Marking the lot closed with all 2 lots and passing u2 moves it. It is gone under u1
            // and present under u2, the in-memory detail's InvestorID becomes u2, and the closing
            // query no longer offers it.
            lot.isClosed = 1;
            lot.ClosedVolume = 2;
            _db.UpdatePositionTrade(lot, "u2");

            Assert.Null(_db.QueryPositionTrade("u1", "501", StandIn.Today));
            Assert.Equal("u2", _db.QueryPositionTrade("u2", "501", StandIn.Today).UserID);
            Assert.Equal("u2", TradingData.PositionDetails.Single().InvestorID);
            Assert.Empty(_db.QueryPositionTrades("inv1", "u2", "cu2601", Buy, Open, Open, StandIn.Today));

            // Deleting the lot removes both its row and its in-memory detail.
            _db.DeletePositionTrade("u2", "501", StandIn.Today);
            Assert.Empty(_db.QueryPositionTrades("inv1"));
            Assert.Empty(TradingData.PositionDetails);
        }

        [Fact]
        public void OpenLotsForClosing_OldestFirstWithTheCallersOwnLotInFront()
        {
            StandIn.Empty("TPositionTrades");
            // The lots are inserted out of order on purpose. Today: 12, 10 and 9. Yesterday: 11.
            // Sell lot 8 from two days ago is never returned, because the queries ask for Buy.
            _db.InsertTPositionTrades(Lot("u2", "12", StandIn.Today, StandIn.Today));
            _db.InsertTPositionTrades(Lot("u2", "11", StandIn.DaysAgo(1), StandIn.DaysAgo(1)));
            _db.InsertTPositionTrades(Lot("u1", "10", StandIn.Today, StandIn.Today));
            _db.InsertTPositionTrades(Lot("u2", "9", StandIn.Today, StandIn.Today));
            Trade sold = Lot("u1", "8", StandIn.DaysAgo(2), StandIn.DaysAgo(2));
            sold.Direction = Sell;
            _db.InsertTPositionTrades(sold);

            // For u1 its own lot 10 leads, and the rest follow from the oldest day: 11 from
            // yesterday, then 9 and 12 from today. For u3, who owns none, the order is 11, 9, 10,
            // 12. The by-user form returns u2's lots only: 11, 9, 12.
            Assert.Equal(new[] { "10", "11", "9", "12" }, _db.QueryPositionTrades("inv1", "u1", "cu2601", Buy, Open, Open, StandIn.Today).Select(t => t.TradeID));
            Assert.Equal(new[] { "11", "9", "10", "12" }, _db.QueryPositionTrades("inv1", "u3", "cu2601", Buy, Open, Open, StandIn.Today).Select(t => t.TradeID));
            Assert.Equal(new[] { "11", "9", "12" }, _db.QueryPositionTradesByUserId("inv1", "u2", "cu2601", Buy, Open, Open, StandIn.Today).Select(t => t.TradeID));
        }

        [Fact]
        public void OpenLotsForClosing_CloseTodayAndCloseYesterdayFilterByTradingDay()
        {
            StandIn.Empty("TPositionTrades");
            // Lots from today, yesterday and five days ago.
            _db.InsertTPositionTrades(Lot("u1", "21", StandIn.Today, StandIn.Today));
            _db.InsertTPositionTrades(Lot("u1", "22", StandIn.DaysAgo(1), StandIn.DaysAgo(1)));
            _db.InsertTPositionTrades(Lot("u1", "23", StandIn.DaysAgo(5), StandIn.DaysAgo(5)));

            // OF_CloseToday keeps only today's lot 21. OF_CloseYesterday keeps the older two,
            // oldest first: 23, then 22. The non-by-user query gives the same for u9 as the owner
            // would get, while the by-user form is asked as the owner u1.
            Assert.Equal(new[] { "21" }, _db.QueryPositionTrades("inv1", "u1", "cu2601", Buy, Open, OffsetFlagType.OF_CloseToday, StandIn.Today).Select(t => t.TradeID));
            Assert.Equal(new[] { "23", "22" }, _db.QueryPositionTrades("inv1", "u9", "cu2601", Buy, Open, OffsetFlagType.OF_CloseYesterday, StandIn.Today).Select(t => t.TradeID));
            Assert.Equal(new[] { "21" }, _db.QueryPositionTradesByUserId("inv1", "u1", "cu2601", Buy, Open, OffsetFlagType.OF_CloseToday, StandIn.Today).Select(t => t.TradeID));
            Assert.Equal(new[] { "23", "22" }, _db.QueryPositionTradesByUserId("inv1", "u1", "cu2601", Buy, Open, OffsetFlagType.OF_CloseYesterday, StandIn.Today).Select(t => t.TradeID));
        }

        [Fact]
        public void ContractRisk_IsKeyedByInvestor()
        {
            StandIn.Empty("TContractRisk");
            SqlDataAccess.GetInstance().ExecuteNonQuery("INSERT INTO TContractRisk (UserID, InvestorID, RiskVolume, RiskMargin, RiskLoss, RiskTradeCount) VALUES ('u1', 'inv1', 10, 50000, 3000, 20)");

            // The result is keyed by InvestorID, not by user, and a user without rows gives an
            // empty dictionary.
            CContractRisk risk = _db.QueryContractRisk("inv1", "u1")["inv1"];
            Assert.Equal(10, risk.RiskVolume);
            Assert.Equal(50000, risk.RiskMargin);
            Assert.Equal(3000, risk.RiskLoss);
            Assert.Equal(20, risk.RiskTradeCount);
            Assert.Empty(_db.QueryContractRisk("inv1", "u2"));
        }

        [Fact]
        public void TradeProducts_ExpandToTheContractsInMemory()
        {
            StandIn.Empty("TradeProduct");
            SqlDataAccess.GetInstance().ExecuteNonQuery("INSERT INTO TradeProduct (InvestorId, ProductId) VALUES ('inv1', 'cu')");
            // The stored product cu is matched against TradingData's in-memory contracts, so only
            // contracts added to ContractCollection can come back: cu2601 and cu2602, not al2601.
            TradingData.ContractCollection.Clear();
            TradingData.AddContract(new Contract("cu2601") { ProductID = "cu" });
            TradingData.AddContract(new Contract("cu2602") { ProductID = "cu" });
            TradingData.AddContract(new Contract("al2601") { ProductID = "al" });

            Assert.Equal(new[] { "cu2601", "cu2602" }, _db.QueryTradeProduct("inv1").Select(c => c.InstrumentID));
        }

        [Fact]
        public void TradingDataLoad_ReplacesProductsOrdersAndLotsWithTheDatabases()
        {
            StandIn.Empty("TradeProduct", "TOrders", "TPositionTrades");
            SqlDataAccess.GetInstance().ExecuteNonQuery("INSERT INTO TradeProduct (InvestorId, ProductId) VALUES ('inv1', 'cu')");
            TradingData.ContractCollection.Clear();
            TradingData.AddContract(new Contract("cu2601") { ProductID = "cu" });
            _db.InsertOrder(OrderField("31", StandIn.Today), "u1", 5, 1);
            _db.InsertTPositionTrades(Lot("u1", "601", StandIn.Today, StandIn.Today));
            // The stale order held in memory must be gone after Load. The products, orders and
            // lots must match the one stored row of each.
            TradingData.AddOrder(new Order { OrderRef = "stale" });

            TradingData.Load("inv1", "9999");

            Assert.Equal("cu2601", TradingData.TradeProducts.Single().InstrumentID);
            Assert.Equal("31", TradingData._OrderCollection.Single().OrderRef);
            Assert.Equal("601", TradingData._PositionTradeCollection.Single().TradeID);
        }
    }
}
