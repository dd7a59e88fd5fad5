/*
 * Orders cut descriptions first by lower temperature and then by upper temperature, so that a list
 * of cuts can be sorted through this IComparer. A bound counts as unset when it is null or its
 * VType is UNSET. An unset lower bound sorts first and an unset upper bound sorts last. Two SI
 * values within 1.0e-6 of each other count as equal.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    using BelneLia.TorroRex.Infrastructure;
    using System;
    using System.Collections.Generic;

    public class CompareCutDescription : IComparer<IValvariaCutDescription>
    {
        /// <summary>
        /// x and y themselves must not be null; only their temperature bounds are checked for null.
        /// </summary>
        public int Compare(IValvariaCutDescription x, IValvariaCutDescription y)
        {
            if (x.LowerTemperature == null || x.LowerTemperature.VType == ValvariaValueType.UNSET)
            {
                // When both lower bounds are unset the cuts are treated as equal.
                if (y.LowerTemperature == null || y.LowerTemperature.VType == ValvariaValueType.UNSET)
                {
                    return 0;
                }
                return -1;
            }
            if (y.LowerTemperature == null || y.LowerTemperature.VType == ValvariaValueType.UNSET)
            {
                return 1;
            }

            int result = 0;
            // Example: lower bounds of 70 and 110 are not within 1.0e-6, so the branch further
            // down returns -1 and the 70 cut goes first.
            if (Math.Abs(x.LowerTemperature.ValueSI - y.LowerTemperature.ValueSI) < 1.0e-6)
            {
                if (x.UpperTemperature == null || x.UpperTemperature.VType == ValvariaValueType.UNSET)
                {
                    // When both upper bounds are unset the cuts are treated as equal.
                    if (y.UpperTemperature == null || y.UpperTemperature.VType == ValvariaValueType.UNSET)
                    {
                        return 0;
                    }
                    // An open upper bound puts x after y. For example, x from 537.8 to unset
                    // against y from 537.8 to 600 gives 1.
                    return 1;
                }
                if (y.UpperTemperature == null || y.UpperTemperature.VType == ValvariaValueType.UNSET)
                {
                    return -1;
                }
                if (Math.Abs(x.UpperTemperature.ValueSI - y.UpperTemperature.ValueSI) < 1.0e-6)
                {
                    result = 0;
                }
                else if (x.UpperTemperature.ValueSI - y.UpperTemperature.ValueSI > 1.0e-6)
                {
                    result = 1;
                }
                else
                {
                    result = -1;
                }

            }
            else if (x.LowerTemperature.ValueSI - y.LowerTemperature.ValueSI < 1.0e-6)
            {
                result = -1;
            }
            else
            {
                result = 1;
            }
            return result;
        }
    }
}
