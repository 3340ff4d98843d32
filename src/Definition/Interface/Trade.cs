using GalraZo.CTPInterop;

namespace GalraZo.Definition.Interface
{
    /// <summary>
    /// A trade or an open position lot. isClosed is 0 while the lot is open and 1 once closed.
    /// nDataTime is the sort key the lot queries build from TradeDate and TradeID.
    /// </summary>
    public class Trade
    {
        public string UserID { get; set; }
        public string InvestorID { get; set; }
        public string BrokerID { get; set; }
        public string InstrumentID { get; set; }
        public string OrderRef { get; set; }
        public string ExchangeID { get; set; }
        public string TradeID { get; set; }
        public CTPDirectionType Direction { get; set; }
        public string OrderSysID { get; set; }
        public OffsetFlagType OffsetFlag { get; set; }
        public HedgeFlagType HedgeFlag { get; set; }
        public string ClientID { get; set; }
        public double Price { get; set; }
        public int Volume { get; set; }
        public TradeType TradeType { get; set; }
        public string OrderLocalID { get; set; }
        public string TradeDate { get; set; }
        public string TradeTime { get; set; }
        public string TradingDay { get; set; }
        public int SettlementID { get; set; }
        public int IsLoaclOrder { get; set; }
        public int isClosed { get; set; }
        public int ClosedVolume { get; set; }
        public string ClosedTradeId { get; set; }
        public int ClosedTradeVolume { get; set; }
        public double ClosedTradePrice { get; set; }
        public string CloseTradingDay { get; set; }
        public string ClosedTradeUserId { get; set; }
        public long nDataTime { get; set; }
    }
}
