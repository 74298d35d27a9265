/*
 * Orders byte lists lexicographically: the first differing byte decides, and a null list counts as
 * empty.
 */
namespace Brateria.Core.Comparers;

using System.Collections.Generic;

public class ByteListComparer : IComparer<IList<byte>>
{
    public int Compare(IList<byte>? x, IList<byte>? y)
    {
        int result;

        IList<byte> safeX = x ?? [];
        IList<byte> safeY = y ?? [];

        for (int i = 0; i < Math.Min(safeX.Count, safeY.Count); i++)
        {
            result = safeX[i].CompareTo(safeY[i]);
            if (result != 0)
            {
                return result;
            }
        }

        // When all shared positions match, the shorter list sorts first; for example, [1,2]
        // against [1,2,3] gives 2.CompareTo(3), a negative result.
        return safeX.Count.CompareTo(safeY.Count);
    }
}
