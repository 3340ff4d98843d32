/*
 * Tests how TradingData stores and finds contracts, users, orders, position details, position
 * trades, positions, margins and contract risks. Most of these live in static collections that
 * persist across tests, so the constructor clears them; xunit creates a new class instance for
 * each test, so that clearing runs before every test. Entries are matched on their key fields
 * (instrument, user, order ids, trading day, direction and hedge flag), and a wrong key gives
 * null. Several tests check which entry wins when two share a key, or that a returned list is
 * separate from the stored collection.
 */
using System.Linq;
using GalraZo.Business;
using GalraZo.CTPInterop;
using GalraZo.Definition.Interface;
using Xunit;

namespace GalraZo.Tests
{
    public class TradingDataTests
    {
        /// <summary>
        /// Direction and hedge flag are made by casting raw character codes. Lot and the position
        /// test share these values.
        /// </summary>
        private static readonly CTPDirectionType Buy = (CTPDirectionType)'0';
        private static readonly HedgeFlagType Speculation = (HedgeFlagType)'1';

        public TradingDataTests()
        {
            // Clears every static collection these tests read, so entries from one test cannot
            // answer lookups in another.
            TradingData.ContractCollection.Clear();
            TradingData.Products.Clear();
            TradingData.Users.Clear();
            TradingData._OrderCollection.Clear();
            TradingData.TodayOrders.Clear();
            TradingData.OrgTodayOrders.Clear();
            TradingData.PositionDetails.Clear();
            TradingData._PositionTradeCollection.Clear();
            TradingData._PositionCollection.Clear();
            TradingData.Margins.Clear();
        }

        /// <summary>
        /// Builds a trade for investor inv1: 3 lots at price 70000, with OrderSysID set to sys plus
        /// the trade id, which is the key GetPositionTradeBySysId looks for.
        /// </summary>
        private static Trade Lot(string userId, string tradeId, string tradingDay)
        {
            return new Trade
            {
                InvestorID = "inv1", UserID = userId, TradeID = tradeId, TradingDay = tradingDay, OrderSysID = "sys" + tradeId,
                InstrumentID = "cu2601", BrokerID = "9999", ExchangeID = "SHFE", HedgeFlag = Speculation, Direction = Buy,
                Volume = 3, Price = 70000
            };
        }

        [Fact]
        public void UpdateContract_AddsNewInstrumentThenUpdatesItInPlace()
        {
            CThostFtdcInstrumentField instrument = new CThostFtdcInstrumentField
            {
                InstrumentID = "cu2601", ProductID = "cu", ExchangeID = "SHFE", VolumeMultiple = 5,
                LongMarginRatio = 0.1, ShortMarginRatio = 0.12, IsTrading = true
            };
            // The first call creates a Contract and registers the product. The test expects
            // LongMarginRatio to land in LongMarginRatioByMoney and ShortMarginRatio in
            // ShortMarginRatio.
            TradingData.UpdateContract(instrument);
            Contract added = TradingData.GetContract("cu2601");
            Assert.Equal(5, added.VolumeMultiple);
            Assert.Equal(0.1, added.LongMarginRatioByMoney);
            Assert.Equal(0.12, added.ShortMarginRatio);
            // The Products entry maps the product id to itself: key cu, value cu.
            Assert.Equal("cu", TradingData.Products["cu"]);

            instrument.VolumeMultiple = 10;
            // A second call with the same InstrumentID edits the stored contract instead of adding
            // one. The reference taken earlier therefore sees VolumeMultiple go from 5 to 10, and
            // the collection still holds a single contract.
            TradingData.UpdateContract(instrument);
            Assert.Single(TradingData.ContractCollection);
            Assert.Same(added, TradingData.GetContract("cu2601"));
            Assert.Equal(10, added.VolumeMultiple);
        }

        [Fact]
        public void GetContract_ReturnsLastOfSameIdAndGetContractsFiltersByProduct()
        {
            Contract first = new Contract("cu2601") { ProductID = "cu" };
            Contract second = new Contract("cu2601") { ProductID = "cu" };
            TradingData.AddContract(first);
            TradingData.AddContract(new Contract("al2601") { ProductID = "al" });
            TradingData.AddContract(second);

            // AddContract keeps duplicate ids. GetContract returns the later one, second, and
            // gives null for an id never added.
            Assert.Same(second, TradingData.GetContract("cu2601"));
            Assert.Null(TradingData.GetContract("zn2601"));
            // GetContracts returns every contract of product cu in insertion order, including both
            // duplicates, and skips al.
            Assert.Equal(new[] { first, second }, TradingData.GetContracts("cu"));
        }

        [Fact]
        public void GetUser_ReturnsMostRecentlyAddedOrNull()
        {
            User older = new User { UserID = "u1" };
            User newer = new User { UserID = "u1" };
            TradingData.Users.Add(older);
            TradingData.Users.Add(newer);

            // With two users sharing an id, GetUser returns the one added last, and null when no
            // user matches.
            Assert.Same(newer, TradingData.GetUser("u1"));
            Assert.Null(TradingData.GetUser("nobody"));
        }

        [Fact]
        public void GetOrder_MatchesBySysIdOrBySession()
        {
            Order order = new Order { OrderRef = "7", OrderSysID = "S7", SessionID = 12, TradingDay = "20261213" };
            TradingData.AddOrder(order);

            // One overload matches on OrderRef, OrderSysID and trading day; the other matches on
            // OrderRef, SessionID and trading day. A different day or session gives null.
            Assert.Same(order, TradingData.GetOrder("7", "S7", "20261213"));
            Assert.Same(order, TradingData.GetOrder("7", 12, "20261213"));
            Assert.Null(TradingData.GetOrder("7", "S7", "20261212"));
            Assert.Null(TradingData.GetOrder("7", 13, "20261213"));
        }

        [Fact]
        public void GetSuspendedOrders_LeavesOutAllTradedCanceledAndOtherDays()
        {
            Order open = new Order { TradingDay = "20261213", OrderStatus = (CTPOrderStatusType)'3' };
            TradingData.AddOrder(open);
            TradingData.AddOrder(new Order { TradingDay = "20261213", OrderStatus = CTPOrderStatusType.AllTraded });
            TradingData.AddOrder(new Order { TradingDay = "20261213", OrderStatus = CTPOrderStatusType.Canceled });
            TradingData.AddOrder(new Order { TradingDay = "20261212", OrderStatus = (CTPOrderStatusType)'3' });

            // Of the four orders, only the first is both on the asked day and in a status other
            // than AllTraded or Canceled.
            var suspended = TradingData.GetSuspendedOrders("20261213");
            Assert.Equal(new[] { open }, suspended);
            // Clearing the returned list leaves all four stored orders in place, so
            // GetSuspendedOrders returns a separate list.
            suspended.Clear();
            Assert.Equal(4, TradingData._OrderCollection.Count);
        }

        [Fact]
        public void DeleteTodayOrder_RemovesEveryMatchButGetTodayOrderStillReadsTheOriginals()
        {
            CThostFtdcOrderField order = new CThostFtdcOrderField { OrderSysID = "S1", OrderRef = "1", TradingDay = "20261213" };
            CThostFtdcOrderField other = new CThostFtdcOrderField { OrderSysID = "S2", OrderRef = "2", TradingDay = "20261213" };
            // S1 appears twice in both TodayOrders and OrgTodayOrders.
            TradingData.TodayOrders.AddRange(new[] { order, other, order });
            TradingData.OrgTodayOrders.AddRange(new[] { order, other, order });

            TradingData.DeleteTodayOrder("S1", "1", "20261213");

            // Both S1 entries are gone from TodayOrders, so deletion removes every match, not just
            // the first.
            Assert.Equal(new[] { "S2" }, TradingData.TodayOrders.Select(o => o.OrderSysID));
            // GetTodayOrder still finds two S1 entries, because it reads OrgTodayOrders, which
            // DeleteTodayOrder leaves untouched.
            Assert.Equal(2, TradingData.GetTodayOrder("S1", "1", "20261213").Count);
        }

        [Fact]
        public void PositionDetails_AddUpdateAndDelete()
        {
            Trade trade = Lot("u1", "101", "20261213");
            // A new detail takes the trade's UserID (u1) as its InvestorID, not its InvestorID
            // (inv1). It takes the trading day as OpenDate and the price as OpenPrice.
            TradingData.AddPositionDetails(trade);
            CThostFtdcInvestorPositionDetailField added = TradingData.PositionDetails.Single();
            Assert.Equal("u1", added.InvestorID);
            Assert.Equal("20261213", added.OpenDate);
            Assert.Equal(70000, added.OpenPrice);

            trade.Volume = 1;
            trade.Price = 71000;
            // The stored detail matching this trade gets InvestorID u2, Volume 1 and OpenPrice
            // 71000 from the arguments.
            TradingData.UpdatePositionDetails(trade, "u2");
            CThostFtdcInvestorPositionDetailField updated = TradingData.PositionDetails.Single();
            Assert.Equal("u2", updated.InvestorID);
            Assert.Equal(1, updated.Volume);
            Assert.Equal(71000, updated.OpenPrice);

            // Deletion is keyed on the investor id now stored (u2), the trade id and the open
            // date.
            TradingData.DeletePositionDetails("u2", "101", "20261213");
            Assert.Empty(TradingData.PositionDetails);
        }

        [Fact]
        public void UpdatePositionDetails_WithoutAMatchChangesNothing()
        {
            TradingData.AddPositionDetails(Lot("u1", "101", "20261213"));

            // A trade with another TradeID finds no stored detail, so the existing entry keeps
            // InvestorID u1.
            TradingData.UpdatePositionDetails(Lot("u1", "102", "20261213"), "u2");

            Assert.Equal("u1", TradingData.PositionDetails.Single().InvestorID);
        }

        [Fact]
        public void DeletePositionDetails_RemovesOnlyTheFirstMatch()
        {
            TradingData.AddPositionDetails(Lot("u1", "101", "20261213"));
            TradingData.AddPositionDetails(Lot("u1", "101", "20261213"));

            // Two identical details are stored. One delete removes only the first match and leaves
            // one.
            TradingData.DeletePositionDetails("u1", "101", "20261213");

            Assert.Single(TradingData.PositionDetails);
        }

        [Fact]
        public void PositionTradeLookups_MatchEveryKey()
        {
            // AddPositionTrade is called on an instance, but the lookups are static, so both work
            // on the same static collection.
            TradingData data = new TradingData();
            Trade lot = Lot("u1", "101", "20261213");
            data.AddPositionTrade(lot);
            data.AddPositionTrade(Lot("u2", "102", "20261213"));

            Assert.Same(lot, TradingData.GetPositionTrade("u1", "101", "20261213"));
            Assert.Same(lot, TradingData.GetPositionTradeByTradingday("u1", "101", "20261213"));
            Assert.Same(lot, TradingData.QueryPositionTradeById("inv1", "u1", "101", "20261213"));
            Assert.Same(lot, TradingData.GetPositionTradeByTradeId("inv1", "u1", "101", "20261213"));
            Assert.Same(lot, TradingData.GetPositionTradeBySysId("inv1", "u1", "sys101", "20261213"));
            // A different investor id, or a different trading day in the next check, makes the
            // lookup give null.
            Assert.Null(TradingData.GetPositionTradeByTradeId("inv2", "u1", "101", "20261213"));
            Assert.Null(TradingData.GetPositionTrade("u1", "101", "20261212"));

            // Filtering by investor inv1 and user u1 leaves out u2's trade. Clearing the result
            // keeps both stored trades, so the list returned is separate.
            var mine = TradingData.QueryPositionTrades("inv1", "u1");
            Assert.Equal(new[] { lot }, mine);
            mine.Clear();
            Assert.Equal(2, TradingData._PositionTradeCollection.Count);
        }

        [Fact]
        public void PositionsMarginsAndRisks_AreFoundByTheirKeys()
        {
            TradingData data = new TradingData();
            Position position = new Position("cu2601", Buy) { UserID = "u1", HedgeFlag = Speculation };
            data.AddPosition(position);
            // Positions are keyed by user, instrument, direction and hedge flag; the other
            // direction code finds nothing.
            Assert.Same(position, data.GetPosition("u1", "cu2601", Buy, Speculation));
            Assert.Null(data.GetPosition("u1", "cu2601", (CTPDirectionType)'1', Speculation));

            CMargin margin = new CMargin { InstrumentID = "cu2601" };
            data.AddMarginr(new CMargin { InstrumentID = "cu2601" });
            // A second margin for the same instrument replaces the first. Only one entry remains,
            // and it is the one added last.
            data.AddMarginr(margin);
            Assert.Single(TradingData.Margins);
            Assert.Same(margin, data.GetMargin("cu2601"));
            Assert.Null(data.GetMargin("al2601"));

            CContractRisk risk = new CContractRisk { Contract = new Contract("cu2601") };
            data.CContractRisks["anyKey"] = risk;
            // The risk is stored under an unrelated dictionary key, yet GetContractRisk finds it
            // by its Contract's instrument id.
            Assert.Same(risk, data.GetContractRisk("cu2601"));
            Assert.Null(data.GetContractRisk("al2601"));
        }
    }
}
