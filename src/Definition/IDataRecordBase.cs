namespace GalraZo.Definition
{
    /// <summary>
    /// One row, read by column position or by column name.
    /// </summary>
    public interface IDataRecordBase
    {
        object this[int index] { get; }

        object this[string index] { get; }
    }
}
