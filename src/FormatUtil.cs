/*
 * Turns a number into a rounded value with a unit by repeated division; file sizes use decimal
 * steps of 1000.
 */
using System;

namespace Mivador
{
    public static class FormatUtil
    {
        private static string[] FileSizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        public static string Format(double rawdata, double numSystem, string[] units, int digits)
        {
            if (units == null || units.Length <= 0 || numSystem <= 0 || rawdata <= 0)
            {
                return string.Format("{0}", Math.Round(rawdata, digits));
            }

            // Division stops at the last unit, so 1500000 with base 1000 becomes 1500 then 1.5,
            // printed as 1.5 MB, while values past PB keep growing in PB. Zero, negative or
            // unitless input returns just the rounded number.
            int index = 0;
            while (index < units.Length - 1 && rawdata >= numSystem)
            {
                rawdata /= numSystem;
                index++;
            }
            return string.Format("{0} {1}", Math.Round(rawdata, digits), units[index]);
        }

        public static string FileSizeFormat(double filesize, int digits)
        {
            return Format(filesize, 1000, FileSizeUnits, digits);
        }
    }
}
