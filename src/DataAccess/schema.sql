-- The tables DataBaseHelper reads and writes, with the columns it names, spelled as it spells
-- them. Columns that a query reads as numbers and no insert writes default to 0.

CREATE TABLE TContract (
    InstrumentID nvarchar(50) NOT NULL,
    ExchangeID nvarchar(50),
    InstrumentName nvarchar(100),
    ProductID nvarchar(50),
    ProductClass int,
    DeliveryYear int,
    DeliveryMonth int,
    MaxMarketOrderVolume int,
    MinMarketOrderVolume int,
    MaxLimitOrderVolume int,
    MinLimitOrderVolume int,
    VolumeMultiple int,
    PriceTick float,
    CreateDate nvarchar(50),
    OpenDate nvarchar(50),
    ExpireDate nvarchar(50),
    StartDelivDate nvarchar(50),
    EndDelivDate nvarchar(50),
    InstLifePhase int,
    IsTrading int,
    PositionType int,
    PositionDateType int,
    UnderlyingInstrID nvarchar(50),
    StrikePrice float,
    OptionsType int,
    UnderlyingMultiple float,
    CombinationType int
);

CREATE TABLE AccountCommission (
    InvestorID nvarchar(50) NOT NULL,
    BrokerID nvarchar(50) NOT NULL,
    InstrumentID nvarchar(50) NOT NULL,
    OpenRatioByMoney float,
    OpenRatioByVolume float,
    CloseRatioByMoney float,
    CloseRatioByVolume float,
    CloseTodayRatioByMoney float,
    CloseTodayRatioByVolume float
);

CREATE TABLE AccountMargin (
    InvestorID nvarchar(50) NOT NULL,
    BrokerID nvarchar(50) NOT NULL,
    InstrumentID nvarchar(50) NOT NULL,
    HedgeFlag int NOT NULL,
    LongMarginRatioByMoney float,
    LongMarginRatioByVolume float,
    ShortMarginRatioByMoney float,
    ShortMarginRatioByVolume float
);

CREATE TABLE Accounts (
    ClientID nvarchar(50) NOT NULL,
    ParentClientID nvarchar(50),
    ClientType int DEFAULT 0,
    ClientName nvarchar(100),
    ClientPW nvarchar(50),
    BroketID nvarchar(50)
);

CREATE TABLE LastAccountSummaries (
    ClientID nvarchar(50) NOT NULL,
    BalanceCF float DEFAULT 0
);

CREATE TABLE TOrders (
    BrokerID nvarchar(50),
    InvestorID nvarchar(50),
    InstrumentID nvarchar(50),
    ExchangeID nvarchar(50),
    OrderRef nvarchar(50),
    SessionID int,
    UserID nvarchar(50),
    OrderPriceType int,
    Direction int,
    CombOffsetFlag int,
    CombHedgeFlag int,
    LimitPrice float,
    OrderLocalID nvarchar(50),
    ClientID nvarchar(50),
    TradingDay nvarchar(50),
    SettlementID int,
    OrderSysID nvarchar(50),
    OrderStatus int,
    OrderType int,
    VolumeTraded int,
    InsertTime nvarchar(50),
    SuspendTime nvarchar(50),
    UpdateTime nvarchar(50),
    CancelTime nvarchar(50),
    VolumeTotal int,
    VolumeTotalOriginal int,
    IsLoaclOrder int,
    ChannelID int
);

CREATE TABLE TUserPositions (
    UserID nvarchar(50),
    InvestorID nvarchar(50),
    BrokerID nvarchar(50),
    InstrumentID nvarchar(50),
    ExchangeID nvarchar(50),
    HedgeFlag int,
    Direction int,
    Volume int,
    OpenPrice float,
    Margin float,
    ExchMargin float,
    OpenDate nvarchar(50),
    TradeID nvarchar(50),
    TradingDay nvarchar(50),
    SettlementID int DEFAULT 0,
    TradeType int DEFAULT 0,
    CloseProfitByDate float DEFAULT 0,
    CloseProfitByTrade float DEFAULT 0,
    PositionProfitByDate float DEFAULT 0,
    PositionProfitByTrade float DEFAULT 0,
    MarginRateByMoney float DEFAULT 0,
    MarginRateByVolume float DEFAULT 0,
    LastSettlementPrice float DEFAULT 0,
    SettlementPrice float DEFAULT 0
);

CREATE TABLE TTrades (
    UserID nvarchar(50),
    InvestorID nvarchar(50),
    BrokerID nvarchar(50),
    InstrumentID nvarchar(50),
    OrderRef nvarchar(50),
    ExchangeID nvarchar(50),
    TradeID nvarchar(50),
    Direction int,
    OrderSysID nvarchar(50),
    OffsetFlag int,
    HedgeFlag int,
    ClientID nvarchar(50),
    Price float,
    Volume int,
    TradeType int,
    OrderLocalID nvarchar(50),
    TradeDate nvarchar(50),
    TradeTime nvarchar(50),
    TradingDay nvarchar(50),
    SettlementID int,
    IsLoaclOrder int
);

CREATE TABLE TTodayUserOrder (
    BrokerID nvarchar(50),
    InvestorID nvarchar(50),
    InstrumentID nvarchar(50),
    ExchangeID nvarchar(50),
    OrderRef nvarchar(50),
    SessionID int,
    UserID nvarchar(50),
    OrderPriceType int,
    Direction int,
    CombOffsetFlag int,
    CombHedgeFlag int,
    LimitPrice float,
    OrderLocalID nvarchar(50),
    ClientID nvarchar(50),
    TradingDay nvarchar(50),
    SettlementID int,
    OrderSysID nvarchar(50),
    OrderStatus int,
    OrderType int,
    VolumeTraded int,
    InsertTime nvarchar(50),
    SuspendTime nvarchar(50),
    UpdateTime nvarchar(50),
    CancelTime nvarchar(50),
    VolumeTotal int,
    VolumeTotalOriginal int,
    IsLoaclOrder int,
    ChannelID int
);

CREATE TABLE TTodayUserTrade (
    UserID nvarchar(50),
    InvestorID nvarchar(50),
    BrokerID nvarchar(50),
    InstrumentID nvarchar(50),
    OrderRef nvarchar(50),
    ExchangeID nvarchar(50),
    TradeID nvarchar(50),
    Direction int,
    OrderSysID nvarchar(50),
    OffsetFlag int,
    HedgeFlag int,
    ClientID nvarchar(50),
    Price float,
    Volume int,
    TradeType int,
    OrderLocalID nvarchar(50),
    TradeDate nvarchar(50),
    TradeTime nvarchar(50),
    TradingDay nvarchar(50),
    SettlementID int,
    IsLoaclOrder int,
    ClosedTradeId nvarchar(50),
    ClosedTradeVolume int,
    ClosedTradePrice float,
    CloseTradingDay nvarchar(50),
    ClosedTradeUserId nvarchar(50)
);

CREATE TABLE TPositionTrades (
    UserID nvarchar(50),
    InvestorID nvarchar(50),
    BrokerID nvarchar(50),
    InstrumentID nvarchar(50),
    OrderRef nvarchar(50),
    ExchangeID nvarchar(50),
    TradeID nvarchar(50),
    Direction int,
    OrderSysID nvarchar(50),
    OffsetFlag int,
    HedgeFlag int,
    ClientID nvarchar(50),
    Price float,
    Volume int,
    TradeType int,
    OrderLocalID nvarchar(50),
    TradeDate nvarchar(50),
    TradeTime nvarchar(50),
    TradingDay nvarchar(50),
    SettlementID int,
    IsLoaclOrder int,
    IsClosed int DEFAULT 0,
    ClosedVolume int DEFAULT 0
);

CREATE TABLE TContractRisk (
    UserID nvarchar(50),
    InvestorID nvarchar(50),
    RiskVolume int DEFAULT 0,
    RiskMargin float DEFAULT 0,
    RiskLoss float DEFAULT 0,
    RiskTradeCount int DEFAULT 0
);

CREATE TABLE TradeProduct (
    InvestorId nvarchar(50) NOT NULL,
    ProductId nvarchar(50) NOT NULL
);
