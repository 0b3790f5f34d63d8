/*
 * Static helpers that read the current UTC clock as a Unix timestamp, turn timestamps back into
 * local DateTime values, and format a second count as text. The three localized formatters split
 * the count with division and modulo and pass the parts as strings to Extension.GetLanguageById.
 * The NoMultiLan variant builds its text directly.
 */
using System;

namespace LightKit
{
    public static class TimeHelper
    {
        public static long GetCurUnixTime()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The cast truncates toward zero, so any fractional second is dropped.
            return (long)ts.TotalSeconds;
        }

        public static long GetCurUnixTimeMS()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return (long)ts.TotalMilliseconds;
        }

        public static DateTime TimeStampToDateTime(long timestamp, bool bSecond)
        {
            // The epoch is shifted into the machine's local time zone, so the value returned is
            // local wall-clock time.
            DateTime d = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            if (bSecond)
                d = d.AddSeconds((double)timestamp);
            else
                d = d.AddMilliseconds((double)timestamp);
            return d;
        }

        public static bool IsWithinOneDay(long oldTime)
        {
            var d = TimeStampToDateTime(oldTime, true);
            var now = TimeStampToDateTime(GetCurUnixTime(), true);

            // Compares calendar dates, not elapsed time: 23:59 and 00:01 the next day give false,
            // although they are only two minutes apart.
            return d.Date == now.Date;
        }

        public static float GetSecondToMin(int seconds)
        {
            return seconds / 60f;
        }

        public static float GetSecondToHour(int seconds)
        {
            return seconds / 3600f;
        }

        public static string SecondToHMSString(long time)
        {
            var hour = time / 3600;
            // Minutes within the hour: 3725 s gives hour 1, minute 125 / 60 = 2 and second 5.
            var minute = time % 3600 / 60;
            var sec = time % 60;

            return Extension.GetLanguageById(10170203, hour.ToString(), minute.ToString(), sec.ToString());
        }

        public static string SecondToMSString(long time)
        {
            // Hours are discarded, so 3725 s and 125 s both yield minute 2 and second 5.
            var minute = time % 3600 / 60;
            var sec = time % 60;

            return Extension.GetLanguageById(10220020, minute.ToString(), sec.ToString());
        }
        
        public static string SecondToMSStringNoMultiLan(long time)
        {
            var minute = time % 3600 / 60;
            var sec = time % 60;

            // Two-digit padding, so 125 s becomes "02:05".
            return minute.ToString("00") + ":" + sec.ToString("00");
        }
        
        public static string SecondToOfflineString(long time)
        {
            var minute = time % 3600 / 60;
            var sec = time % 60;

            return Extension.GetLanguageById(10030201, minute.ToString(), sec.ToString());
        }
    }
}
