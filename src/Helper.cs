/*
 * Converts between decimal card numbers and the bracketed, byte-reversed hex form, and between
 * DateTime and a packed seconds count from the year 2000 that treats every month as 31 days.
 */
using System;
using System.Linq;
using System.Text;

namespace VelraTro.Security.Hardware.ZKT
{
    internal static class Helper
    {
        /// <summary>
        /// Takes the hex digits two at a time from the end, so the least significant byte comes
        /// first, then pads to 10 digits: 74565 is hex 12345, which gives 45, 23, then 1 padded to
        /// 01, so "[4523010000]". Values below 1 give an empty string.
        /// </summary>
        internal static string EncryptCard(long cardNo)
        {
            if (cardNo < 1)
                return string.Empty;

            var strHex = cardNo.ToString("X");
            var sb = new StringBuilder();
            var m = 2;

            for (var i = strHex.Length; i >= 0; i -= 2)
            {
                var j = i - 2;
                if (j < 0)
                {
                    m += j;
                    j = 0;
                }

                var temp = strHex.Substring(j, m);
                sb.Append(temp.PadLeft(2, '0'));
            }

            return $"[{sb.ToString().PadRight(10, '0')}]";
        }

        /// <summary>
        /// Reverses EncryptCard for bracketed input ("[4523010000]" gives 74565). Plain decimal
        /// input is parsed, and value is replaced with its bracketed form. Blank input returns 0
        /// and leaves value unchanged.
        /// </summary>
        internal static long DecryptCard(ref string value)
        {
            var cardNo = 0L;

            if (!string.IsNullOrWhiteSpace(value))
            {
                if (value.StartsWith("[") && value.EndsWith("]"))
                {
                    var sb = new StringBuilder();
                    var m = 2;

                    value = value.TrimStart('[').TrimEnd(']').Trim();

                    for (var i = value.Length; i >= 2; i -= 2)
                    {
                        var j = i - 2;
                        if (j < 0)
                        {
                            m += j;
                            j = 0;
                        }

                        var temp = value.Substring(j, m);
                        sb.Append(temp.PadLeft(2, '0'));
                    }

                    cardNo = Convert.ToInt64(sb.ToString(), 16);
                }
                else
                {
                    cardNo = Convert.ToInt64(value);
                    value = EncryptCard(cardNo);
                }
            }

            return cardNo;
        }

        internal static long GetTime(this DateTime dateTime)
        {
            // Example: 2000-01-02 00:00:01 gives 86401, one packed day plus one second; ToDateTime
            // reverses it.
            return ((dateTime.Year - 2000) * 12 * 31 + (dateTime.Month - 1) * 31 + dateTime.Day - 1) * 86400 + (dateTime.Hour * 60 + dateTime.Minute) * 60 + dateTime.Second;
        }
        internal static DateTime ToDateTime(this int time)
        {
            var s = time % 60;
            time /= 60;
            var min = time % 60;
            time /= 60;
            var h = time % 24;
            time /= 24;
            var d = time % 31 + 1;
            time /= 31;
            var m = time % 12 + 1;
            time /= 12;
            // A packed day that does not exist, such as 31 April, makes the DateTime constructor
            // throw.
            return new DateTime(time + 2000, m, d, h, min, s);
        }
    }
}
