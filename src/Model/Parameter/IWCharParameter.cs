namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// A parameter of two characters.
    /// </summary>
    public interface IWCharParameter : IParameter
    {
        /// <summary>
        /// The two characters as #XX#XX
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Help text
        /// </summary>
        string HumanReadableValue { get; }
    }
}
