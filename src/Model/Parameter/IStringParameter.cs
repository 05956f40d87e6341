namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// A string parameter.
    /// </summary>
    public interface IStringParameter : IParameter
    {
        /// <summary>
        /// Text of the string
        /// </summary>
        string Value { get; set; }
    }
}
