namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// An integer parameter.
    /// </summary>
    public interface IIntegerParameter : IParameter
    {
        /// <summary>
        /// Value in its unit
        /// </summary>
        int Value { get; set; }

        /// <summary>
        /// Unit of the value
        /// </summary>
        string Unit { get; }

        /// <summary>
        /// Minimum value
        /// </summary>
        int Min { get; }

        /// <summary>
        /// Maximum value
        /// </summary>
        int Max { get; }

        /// <summary>
        /// Step between two values
        /// </summary>
        int Increment { get; }
    }
}
