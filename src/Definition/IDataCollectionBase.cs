using System.Collections;

namespace GalraZo.Definition
{
    /// <summary>
    /// The rows of a query, enumerated as IDataRecordBase.
    /// </summary>
    public interface IDataCollectionBase : IEnumerable
    {
    }
}
