/*
 * A mutable record of one tradable contract, keyed by the InstrumentID that the constructor
 * requires; every other property starts at its default and is set afterwards. It has a property of
 * the same name and type for every field of the CTP instrument record. It also has
 * LongMarginRatioByMoney and ShortMarginRatioByMoney, which that record lacks and which match
 * fields of the margin-rate record.
 */
using GalraZo.CTPInterop;

namespace GalraZo.Definition.Interface
{
    /// <summary>
    /// A tradable contract, filled from a CTP instrument or from TContract.
    /// </summary>
    public class Contract
    {
        /// <summary>
        /// With no parameterless constructor, any code building a Contract must have the ID first;
        /// a null ID is stored as given.
        /// </summary>
        public Contract(string instrumentId)
        {
            InstrumentID = instrumentId;
        }

        public string InstrumentID { get; set; }
        public string ExchangeID { get; set; }
        public string InstrumentName { get; set; }
        public string ExchangeInstID { get; set; }
        public string ProductID { get; set; }
        public ProductClassType ProductClass { get; set; }
        public int DeliveryYear { get; set; }
        public int DeliveryMonth { get; set; }
        public int MaxMarketOrderVolume { get; set; }
        public int MinMarketOrderVolume { get; set; }
        public int MaxLimitOrderVolume { get; set; }
        public int MinLimitOrderVolume { get; set; }
        public int VolumeMultiple { get; set; }
        public double PriceTick { get; set; }
        public string CreateDate { get; set; }
        public string OpenDate { get; set; }
        public string ExpireDate { get; set; }
        public string StartDelivDate { get; set; }
        public string EndDelivDate { get; set; }
        public InstLifePhaseType InstLifePhase { get; set; }
        public bool IsTrading { get; set; }
        public PositionType PositionType { get; set; }
        public PositionDateType PositionDateType { get; set; }
        /// <summary>
        /// The instrument's pair; the ByMoney pair two lines below is a separate value that nothing
        /// here keeps equal to it.
        /// </summary>
        public double LongMarginRatio { get; set; }
        public double ShortMarginRatio { get; set; }
        public double LongMarginRatioByMoney { get; set; }
        public double ShortMarginRatioByMoney { get; set; }
        public MaxMarginSideAlgorithmType MaxMarginSideAlgorithm { get; set; }
        public string UnderlyingInstrID { get; set; }
        public double StrikePrice { get; set; }
        public OptionsTypeType OptionsType { get; set; }
        public double UnderlyingMultiple { get; set; }
        public CombinationTypeType CombinationType { get; set; }
    }
}
