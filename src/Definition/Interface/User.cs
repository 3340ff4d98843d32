namespace GalraZo.Definition.Interface
{
    /// <summary>
    /// An account from Accounts: an investor (ClientType 0) or a user under one.
    /// </summary>
    public class User
    {
        public int ClientType { get; set; }
        public string InvestorId { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string InvesPwd { get; set; }
        public string BrokerID { get; set; }
        public double PreBalance { get; set; }
        public double PreAvailable { get; set; }
    }
}
