/*
 * Scales a raw integer by a double factor for display and divides it back; Convert returns the
 * product boxed as a double.
 */
namespace Obledex.CodeScanner.Model
{
    class MultiplyConverter : IIntConverter
    {
        double multiplier;

        public MultiplyConverter(double multiplier)
        {
            this.multiplier = multiplier;
        }


        public object Convert(int input)
        {
            return multiplier * input;
        }

        public int ConvertBack(object input)
        {
            // Truncates toward zero: with multiplier 0.5, input 7.0 gives 14, and with multiplier
            // 2, input 2.9 gives 1; input must be a boxed double.
            return (int)((double)input / multiplier);
        }
    }
}
