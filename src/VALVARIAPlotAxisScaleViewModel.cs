/*
 * Static helpers that round doubles by writing them with custom '#' format strings and parsing the
 * text back. NaN and infinity become 0, and a value that rounds to empty text falls back to 0, to
 * a tiny positive number or to more decimal places. GetFormatString(double) gives smaller
 * magnitudes more decimals, while GetFormatString(int) builds a pattern with a set count. No
 * method here reads the two properties.
 */
using System;

namespace BelneLia.TorroRex.PlotScreen
{
    public class VALVARIAPlotAxisScaleViewModel
    {
        public Microsoft.Practices.Composite.Events.IEventAggregator EventAggregator { get; set; }
        public UI.Infrastructure.PlotType plotType { get; set; }

        public VALVARIAPlotAxisScaleViewModel()
        {
        }

        public static double FormatDouble(double num)
        {
            if (Double.IsNaN(num) || Double.IsInfinity(num))
            {
                return 0;
            }

            double returnNum = 0;
            // A value that rounds to empty text fails TryParse and gives 0; for example, 0 itself
            // returns 0.
            if (double.TryParse(num.ToString(GetFormatString(num)), out returnNum))
            {
                return returnNum;
            }

            return 0;
        }

        public static string GetFormatString(double num)
        {
            // Magnitudes of 0.01 and above keep two decimals. Smaller ones get one more decimal
            // for each factor of ten that is needed, plus one extra. For example, 0.0005 becomes
            // 0.05 and then 5 after two loops, which gives "#.#####", five decimals.
            string strNumber = "#.##";
            num = Math.Abs(num);
            if (0.01 > num)
            {
                num *= 100;
                while (1 > num)
                {
                    num *= 10;
                    strNumber += "#";
                    // The loop stops once the pattern reaches ten characters, so with the final
                    // "#" the result has at most nine decimals.
                    if (9 < strNumber.Length)
                    {
                        break;
                    }
                }
                strNumber += "#";
            }

            return strNumber;
        }

        /// <summary>
        /// Format the double values into different format according the value.
        /// The purpose is to get a value that make cut property calculation possible which depends on yield value.
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static double FormatDoubleForCutProperty(double num)
        {
            if (Double.IsNaN(num) || Double.IsInfinity(num))
            {
                return 0;
            }

            double returnNum = 0;
            if (double.TryParse(num.ToString("#.##"), out returnNum) && returnNum != 0)
            {
                return returnNum;
            }

            // A value under 0.005 writes "#.##" as empty text, so it is tried with 3 to 16
            // decimal places: GetFormatString(int) yields "#.###" up to "#.################".
            for (var i = 3; i < 17; i++)
            {
                // Because i is an int, this call binds to the GetFormatString(int) overload, not
                // the magnitude-based one.
                var format1 = GetFormatString(i);
                if (double.TryParse(num.ToString(format1), out returnNum) && returnNum != 0)
                {
                    return returnNum;
                }
            }

            return 0;
        }

        public static double FormatDouble4Digs(double num)
        {
            if (Double.IsNaN(num) || Double.IsInfinity(num))
            {
                return 0;
            }

            double returnNum = 0;
            // Keeps four decimals; for example, 0.00004 rounds to empty text, which fails TryParse
            // and gives 0.
            if (double.TryParse(num.ToString("#.####"), out returnNum))
            {
                return returnNum;
            }

            return 0;
        }

        /// <summary>
        /// Format the double value such that it will not return a 0 value.
        /// </summary>
        public static double FormatDoublePositiveDigs(double num)
        {
            if (Double.IsNaN(num) || Double.IsInfinity(num))
            {
                return 0;
            }

            double returnNum = 0;
            if (double.TryParse(num.ToString("#.##"), out returnNum))
            {
                // Text that parses to zero or a negative value returns 1e-17, so the result is
                // never 0.
                if (returnNum > 0)
                {
                    return returnNum;
                }
                else
                {
                    return 0.00000000000000001;
                }
            }

            // This is reached only when the two-decimal text fails to parse. For example, 0.004
            // gives empty text, then at i = 3 "#.###" gives 0.004, which is returned.
            for (var i = 3; i < 17; i++)
            {
                var format = GetFormatString(i);
                if (double.TryParse(num.ToString(format), out returnNum) && returnNum > 0)
                {
                    return returnNum;
                }
            }

            return 0.00000000000000001;
        }

        static string GetFormatString(int k)
        {
            // A count of zero or less gives one decimal, the same as a count of 1.
            if (k <= 0)
            {
                return "#.#";
            }
            string strNumber = "#.#";
            for (var i = 1; i < k; i++)
            {
                strNumber += "#";
            }
            return strNumber;
        }
    }
}
