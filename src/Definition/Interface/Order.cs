/*
 * A mutable local order that has every field of the CTP order record plus ChannelID. OrderType is
 * an int rather than CTPOrderType, so it takes any number: ORDT_Normal is stored as 48.
 */
using GalraZo.CTPInterop;

namespace GalraZo.Definition.Interface
{
    /// <summary>
    /// A local order. The combined offset and hedge flags are CTP's five-byte arrays, allocated
    /// here so that element 0 can be set at once.
    /// </summary>
    public class Order
    {
        public string BrokerID { get; set; }
        public string InvestorID { get; set; }
        public string InstrumentID { get; set; }
        public string ExchangeID { get; set; }
        public string OrderRef { get; set; }
        public int SessionID { get; set; }
        public string UserID { get; set; }
        public int ChannelID { get; set; }
        public CTPDirectionType Direction { get; set; }
        public OrderPriceType OrderPriceType { get; set; }
        /// <summary>
        /// Each new Order gets its own zeroed arrays. Assigning another order's array through the
        /// setter makes the two orders share it, and an assigned array may be null or shorter than
        /// five bytes.
        /// </summary>
        public byte[] CombOffsetFlag { get; set; } = new byte[5];
        public byte[] CombHedgeFlag { get; set; } = new byte[5];
        public double LimitPrice { get; set; }
        public string OrderLocalID { get; set; }
        public string ClientID { get; set; }
        public string TradingDay { get; set; }
        public int SettlementID { get; set; }
        public string OrderSysID { get; set; }
        public CTPOrderStatusType OrderStatus { get; set; }
        public int OrderType { get; set; }
        public int VolumeTraded { get; set; }
        public string InsertTime { get; set; }
        public string SuspendTime { get; set; }
        public string UpdateTime { get; set; }
        public string CancelTime { get; set; }
        public int VolumeTotal { get; set; }
        public int VolumeTotalOriginal { get; set; }
    }
}
