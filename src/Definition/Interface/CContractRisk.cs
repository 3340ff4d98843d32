namespace GalraZo.Definition.Interface
{
    /// <summary>
    /// Risk limits of a user on a contract, from TContractRisk.
    /// </summary>
    public class CContractRisk
    {
        public Contract Contract { get; set; }
        public int RiskVolume { get; set; }
        public int RiskMargin { get; set; }
        public int RiskLoss { get; set; }
        public int RiskTradeCount { get; set; }
    }
}
