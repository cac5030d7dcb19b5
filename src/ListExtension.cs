using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq.Expressions;

namespace LaunchPad.Core
{
    public static class ListExtension
    {
        public static void BubbleSort(this IList o)
        {
            for (int i = o.Count - 1; i >= 0; i--)
            {
                for (int j = 1; j <= i; j++)
                {
                    object co = o[j - 1];
                    object co1 = o[j];
                    // Every element must implement IComparable; a null element throws here.
                    if (((IComparable)co).CompareTo(co1) > 0)
                    {
                        // Removing and reinserting at j swaps the pair, as the later item shifts
                        // down to j - 1.
                        o.Remove(co);
                        o.Insert(j, co);
                    }
                }
            }
        }
    }
}
