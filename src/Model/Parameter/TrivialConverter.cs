/*
 * Identity converter: Convert boxes the integer unchanged and ConvertBack unboxes it, so values
 * pass through as they are.
 */
namespace Obledex.CodeScanner.Model
{
    class TrivialConverter : IIntConverter
    {
        public object Convert(int input)
        {
            return input;
        }

        public int ConvertBack(object input)
        {
            return (int)input;
        }
    }
}
