/*
 * Declares the records that the data access code stores and returns: instruments, commission and
 * margin rates, orders, trades and position details, plus several records with no fields at all.
 * Each is a set of public fields with no methods, so any checking is left to whoever fills them.
 * Codes such as direction, offset and status use the byte enums of CTPEnums. An order's combined
 * offset and hedge flags are byte arrays instead, so copying an order record copies only the array
 * reference, and both copies then change the same bytes.
 */
namespace GalraZo.CTPInterop
{
    // CTP's field structures, with the fields this library reads and writes. They are value
    // types: a lookup that finds nothing gives the default, whose strings are null.

    public struct CThostFtdcInstrumentField
    {
        /// <summary>
        /// The only value Contract's constructor takes from a record like this one.
        /// </summary>
        public string InstrumentID;
        public string ExchangeID;
        public string InstrumentName;
        public string ExchangeInstID;
        public string ProductID;
        /// <summary>
        /// ProductClassType and most enums used here define no members, so every stored byte comes
        /// back as an unnamed numeric value of the enum.
        /// </summary>
        public ProductClassType ProductClass;
        public int DeliveryYear;
        public int DeliveryMonth;
        public int MaxMarketOrderVolume;
        public int MinMarketOrderVolume;
        public int MaxLimitOrderVolume;
        public int MinLimitOrderVolume;
        public int VolumeMultiple;
        public double PriceTick;
        /// <summary>
        /// Dates are plain strings; the example writes them as eight digits, year then month then
        /// day, such as 20250102 for 2 January 2025.
        /// </summary>
        public string CreateDate;
        public string OpenDate;
        public string ExpireDate;
        public string StartDelivDate;
        public string EndDelivDate;
        public InstLifePhaseType InstLifePhase;
        public bool IsTrading;
        public PositionType PositionType;
        public PositionDateType PositionDateType;
        /// <summary>
        /// The instrument's own margin pair; the ByMoney pair that Contract also carries has the
        /// names of the margin-rate record's fields, not these.
        /// </summary>
        public double LongMarginRatio;
        public double ShortMarginRatio;
        public MaxMarginSideAlgorithmType MaxMarginSideAlgorithm;
        public string UnderlyingInstrID;
        public double StrikePrice;
        public OptionsTypeType OptionsType;
        public double UnderlyingMultiple;
        public CombinationTypeType CombinationType;
    }

    /// <summary>
    /// Money and volume ratios sit side by side; the example sets only the ByMoney ones, so the
    /// ByVolume ones stay 0.
    /// </summary>
    public struct CThostFtdcInstrumentCommissionRateField
    {
        public string InstrumentID;
        public string InvestorID;
        public string BrokerID;
        public double OpenRatioByMoney;
        public double OpenRatioByVolume;
        public double CloseRatioByMoney;
        public double CloseRatioByVolume;
        public double CloseTodayRatioByMoney;
        public double CloseTodayRatioByVolume;
    }

    public struct CThostFtdcInstrumentMarginRateField
    {
        public string InstrumentID;
        public string InvestorID;
        public string BrokerID;
        public HedgeFlagType HedgeFlag;
        public double LongMarginRatioByMoney;
        public double LongMarginRatioByVolume;
        public double ShortMarginRatioByMoney;
        public double ShortMarginRatioByVolume;
    }

    public struct CThostFtdcOrderField
    {
        public string BrokerID;
        public string InvestorID;
        public string InstrumentID;
        public string ExchangeID;
        public string OrderRef;
        public int SessionID;
        public string UserID;
        public OrderPriceType OrderPriceType;
        public CTPDirectionType Direction;
        /// <summary>
        /// One flag per leg rather than one enum value. Order allocates five bytes, but a default
        /// record leaves this null, so code reading element 0 must check for null first.
        /// </summary>
        public byte[] CombOffsetFlag;
        public byte[] CombHedgeFlag;
        public double LimitPrice;
        public string OrderLocalID;
        public string ClientID;
        public string TradingDay;
        public int SettlementID;
        public string OrderSysID;
        /// <summary>
        /// CTPOrderStatusType names only AllTraded ('0', 48) and Canceled ('5', 53); any other
        /// stored code still casts to the enum but matches no name.
        /// </summary>
        public CTPOrderStatusType OrderStatus;
        /// <summary>
        /// Typed as CTPOrderType here, while Order keeps the same value as an int.
        /// </summary>
        public CTPOrderType OrderType;
        public int VolumeTraded;
        public string InsertTime;
        public string SuspendTime;
        public string UpdateTime;
        public string CancelTime;
        public int VolumeTotal;
        public int VolumeTotalOriginal;
    }

    public struct CThostFtdcTradeField
    {
        public string BrokerID;
        public string InvestorID;
        public string InstrumentID;
        public string OrderRef;
        public string UserID;
        public string ExchangeID;
        public string TradeID;
        public CTPDirectionType Direction;
        public string OrderSysID;
        public string ClientID;
        /// <summary>
        /// A trade carries a single offset code, unlike the order's per-leg array; OF_CloseToday
        /// ('3') and OF_CloseYesterday ('4') are its only named values.
        /// </summary>
        public OffsetFlagType OffsetFlag;
        public HedgeFlagType HedgeFlag;
        public double Price;
        public int Volume;
        public string TradeDate;
        public string TradeTime;
        public TradeType TradeType;
        public string OrderLocalID;
        public string TradingDay;
        public int SettlementID;
    }

    public struct CThostFtdcInvestorPositionDetailField
    {
        public string InstrumentID;
        public string BrokerID;
        public string InvestorID;
        public HedgeFlagType HedgeFlag;
        public CTPDirectionType Direction;
        public string OpenDate;
        public string TradeID;
        public int Volume;
        public double OpenPrice;
        public string TradingDay;
        public TradeType TradeType;
        public string CombInstrumentID;
        public string ExchangeID;
        public double CloseProfitByDate;
        public double CloseProfitByTrade;
        public double PositionProfitByDate;
        public double PositionProfitByTrade;
        public double Margin;
        public double ExchMargin;
        public double MarginRateByMoney;
        public double MarginRateByVolume;
        public double LastSettlementPrice;
        public double SettlementPrice;
        public int CloseVolume;
        public double CloseAmount;
    }

    /// <summary>
    /// This record and the six after it declare no fields, so every value of them is the default
    /// and carries no data.
    /// </summary>
    public struct CThostFtdcTradingAccountField
    {
    }

    public struct CThostFtdcDepthMarketDataField
    {
    }

    public struct CThostFtdcInvestorField
    {
    }

    public struct CThostFtdcSettlementInfoField
    {
    }

    public struct CThostFtdcInvestorPositionField
    {
    }

    public struct CThostFtdcRspUserLoginField
    {
    }

    public struct CThostFtdcTradingCodeField
    {
    }
}
