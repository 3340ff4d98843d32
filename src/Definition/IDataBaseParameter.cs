namespace GalraZo.Definition
{
    /// <summary>
    /// A named value for a parameterized command; the data access classes turn it into their
    /// provider's parameter type.
    /// </summary>
    public interface IDataBaseParameter
    {
        string ParameterName { get; }

        object ParameterValue { get; }
    }
}
