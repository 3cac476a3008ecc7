/*
 * Pairs an integer index with a double key; NNOrder compares two pairs by the key alone, so
 * sorting IntSort items with it puts their indexes in ascending key order.
 */
using System.Collections.Generic;

namespace AvalonPellaTro.Libs
{
    public class IntSort
    {
        public int IntIndex;
        public double RndValue;

        public IntSort(int intIndex, double rndValue)
        {
            this.IntIndex = intIndex;
            this.RndValue = rndValue;
        }

        public class NNOrder : IComparer<IntSort>
        {
            public int Compare(IntSort? x, IntSort? y)
            {
                // Returns 1, -1 or 0 by RndValue only, so items with equal keys are left in no set
                // order.
                if (x.RndValue > y.RndValue)
                {
                    return 1;
                }
                else if (x.RndValue < y.RndValue)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
