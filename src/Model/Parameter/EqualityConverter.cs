/*
 * Maps a raw integer to 1 when it equals any of the configured targets and to 0 otherwise; mapping
 * back is not supported.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obledex.CodeScanner.Model
{
    class EqualityConverter : IIntConverter
    {
        // if input n is one of the target , convert(n) = 1;
        IEnumerable<int> targets;
        public EqualityConverter(IEnumerable<int> targets)
        {
            this.targets = targets;
        }
        public object Convert(int input)
        {
            // Example: with targets {1, 3}, Convert(3) gives 1 and Convert(2) gives 0; an empty
            // target list yields 0 for every input.
            return targets.Where(target => target == input).Count() > 0 ? 1 : 0;
        }

        public int ConvertBack(object input)
        {
            throw new System.NotSupportedException();
        }
    }
}
