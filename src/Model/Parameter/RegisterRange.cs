namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// Represents the range "min~max" of a register value.
    /// </summary>
    abstract class RegisterRange : IRegisterRange
    {
        /// <summary>
        /// The range must contain '~'. "0~255" gives BaseMin "0" and BaseMax "255". Without '~',
        /// bounds[1] throws IndexOutOfRangeException. Parts after a second '~' are ignored.
        /// </summary>
        protected RegisterRange(string range)
        {
            var bounds = range.Split('~');
            BaseMin = bounds[0];
            BaseMax = bounds[1];
        }

        public abstract int ValueSegmentCount { get; }

        /// <summary>
        /// Verifies that the received string is valid within this range.
        /// </summary>
        public abstract bool IsValid(string value);

        /// <summary>
        /// Formats a value typed by the user into the register's notation.
        /// </summary>
        public virtual string Formatting(string value) => value;

        public virtual string Max => BaseMax;

        public virtual string Min => BaseMin;

        /// <summary>
        /// Maximum as written in the range
        /// </summary>
        protected string BaseMax { get; }

        /// <summary>
        /// Minimum as written in the range
        /// </summary>
        protected string BaseMin { get; }
    }
}
