namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// Represents the range of integer register.
    /// </summary>
    sealed class IntRegisterRange : RegisterRange
    {
        public override int ValueSegmentCount { get; } = 1;

        /// <summary>
        /// The base constructor has already split the "min~max" text. A bound that is not an
        /// integer throws FormatException here.
        /// </summary>
        public IntRegisterRange(string range) : base(range)
        {
            // For example, "-10~250" gives MinValue -10 and MaxValue 250.
            MaxValue = int.Parse(Max);
            MinValue = int.Parse(Min);
        }

        /// <summary>
        /// Verifies that the received string is of valid with the format described on pseudo XML file.
        /// </summary>
        /// <param name="value">Received string.</param>
        /// <returns>Returns true if received string is valid, false otherwise.</returns>
        public override bool IsValid(string value)
        {
            // Both bounds are inclusive. For "0~255", "255" is valid, while "256" and "abc" are
            // not.
            return int.TryParse(value, out int number) && IsValid(number);
        }

        /// <summary>
        /// Verifies that the received value is valid.
        /// </summary>
        /// <param name="value">The received value.</param>
        /// <returns>Returns true if received value is valid, flase otherwise.</returns>
        public bool IsValid(int value) => value <= MaxValue && value >= MinValue;

        public int MaxValue { get; }

        public int MinValue { get; }
    }
}
