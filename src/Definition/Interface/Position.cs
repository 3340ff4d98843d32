/*
 * A mutable position of one user, built around the instrument and direction that the constructor
 * sets. Most of its fields match those of the position-detail record; it adds UserID,
 * TodayPosition and SettlementID and lacks CombInstrumentID, CloseVolume and CloseAmount.
 * InstrumentId ends in a lower-case d, unlike InstrumentID in the other types.
 */
using GalraZo.CTPInterop;

namespace GalraZo.Definition.Interface
{
    /// <summary>
    /// A user's position in one instrument and direction.
    /// </summary>
    public class Position
    {
        public Position(string instrumentId, CTPDirectionType direction)
        {
            InstrumentId = instrumentId;
            Direction = direction;
        }

        public string UserID { get; set; }
        public string InvestorID { get; set; }
        public string BrokerID { get; set; }
        public string InstrumentId { get; set; }
        public string ExchangeID { get; set; }
        public HedgeFlagType HedgeFlag { get; set; }
        public CTPDirectionType Direction { get; set; }
        public string OpenDate { get; set; }
        public string TradeID { get; set; }
        public int Volume { get; set; }
        /// <summary>
        /// Held apart from Volume; nothing here checks that it stays within Volume.
        /// </summary>
        public int TodayPosition { get; set; }
        public double OpenPrice { get; set; }
        public string TradingDay { get; set; }
        public int SettlementID { get; set; }
        public TradeType TradeType { get; set; }
        public double CloseProfitByDate { get; set; }
        public double CloseProfitByTrade { get; set; }
        public double PositionProfitByDate { get; set; }
        public double PositionProfitByTrade { get; set; }
        public double Margin { get; set; }
        public double ExchMargin { get; set; }
        public double MarginRateByMoney { get; set; }
        public double MarginRateByVolume { get; set; }
        public double LastSettlementPrice { get; set; }
        public double SettlementPrice { get; set; }
    }
}
