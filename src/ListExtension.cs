/*
 * Sorts a non-generic list in place into ascending order with bubble sort; every element must
 * implement IComparable.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq.Expressions;

namespace LaunchPad.Core
{
    public static class ListExtension
    {
        public static void BubbleSort(this IList list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                for (int j = 1; j <= i; j++)
                {
                    object previous = list[j - 1];
                    object current = list[j];
                    if (((IComparable)previous).CompareTo(current) > 0)
                    {
                        // Swaps the pair by moving previous one slot right, e.g. [3,1,2] becomes
                        // [1,3,2] and then [1,2,3] on the first pass.
                        list.Remove(previous);
                        list.Insert(j, previous);
                    }
                }
            }
        }
    }
}
