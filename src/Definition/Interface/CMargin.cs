namespace GalraZo.Definition.Interface
{
    /// <summary>
    /// A contract's margin entry, found by its InstrumentID.
    /// </summary>
    public class CMargin
    {
        public string InstrumentID { get; set; }
    }
}
