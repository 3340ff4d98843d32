namespace GalraZo.Definition.Interface
{
    /// <summary>
    /// An account's last balance.
    /// </summary>
    public class Account
    {
        public string AccoutId { get; set; }
        public string BrokerId { get; set; }
        public double PreBalance { get; set; }
    }
}
