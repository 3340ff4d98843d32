namespace GalraZo.Utilities
{
    /// <summary>
    /// Type tags of SocketDataRecord's binary form.
    /// </summary>
    public enum PlatFormType : byte
    {
        Bool = 0,
        Int = 1,
        Long = 2,
        Decimal = 3,
        Double = 4,
        String = 5,
        Guid = 6,
        TimeSpan = 7,
        DateTime = 8,
        Byte = 9
    }
}
