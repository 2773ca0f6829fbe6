/*
 * Extension methods convert between strings and byte arrays as Base64 text, UTF-8 text and
 * uppercase hexadecimal text, and each pair undoes the other. Every method first logs its own name
 * at debug level through the shared logger and then makes a single framework or LINQ conversion
 * call. None of them checks its input for null.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Utils.Helpers
{
    public static class CommonHelper
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Fields

        #region Methods

        public static string ToBase64(this byte[] xThis)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            string output = string.Empty;
            output = Convert.ToBase64String(xThis);
            return output;
        }

        public static byte[] FromBase64(this string xThis)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            byte[] output = null;
            output = Convert.FromBase64String(xThis);
            return output;
        }

        public static byte[] GetBytes(this string xThis)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            byte[] output = null;
            output = Encoding.UTF8.GetBytes(xThis);
            return output;
        }

        public static string GetString(this byte[] xThis)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            string output = string.Empty;
            output = Encoding.UTF8.GetString(xThis);
            return output;
        }

        /// <summary>
        /// Each pair of characters is read as one base-16 byte by keeping only the even start
        /// indexes. For "0AFF", indexes 0 and 2 give 0x0A and 0xFF, so the result is {10, 255}.
        /// With an odd-length string the last Substring runs past the end and throws.
        /// </summary>
        public static byte[] GetHexaBytes(this string xThis)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            // Linq way
            byte[] output = Enumerable.Range(0, xThis.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(xThis.Substring(x, 2), 16))
                .ToArray();
            return output;
        }

        /// <summary>
        /// Each byte becomes exactly two uppercase digits, so {10, 255} gives "0AFF", the form
        /// GetHexaBytes reads back.
        /// </summary>
        public static string GetHexaString(this byte[] xThis)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            string output = string.Join(string.Empty, xThis.Select(b => string.Format("{0:X2}", b)));
            return output;
        }

        #endregion Methods
    }
}
