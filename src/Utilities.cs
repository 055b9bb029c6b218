/*
 * Formatting helpers: cash with unit suffixes, seconds as short duration text, and seconds elapsed
 * since a saved date string.
 */
using System;
using System.Globalization;

public static class Utilities
{
    private static readonly string[] units = { "", "K", "M", "B", "T" };

    public static string ConvertCash(this double cash)
    {
        if (cash < 0)
            return "-" + ConvertCash(-cash);

        // Example: 1234567 divides twice to 1.234567 at tier 2 and prints "1.23M"; the floor
        // truncates to two decimals rather than rounding.
        var tier = 0;
        while (cash >= 1000d)
        {
            cash /= 1000d;
            tier++;
        }

        var shown = Math.Floor((decimal)cash * 100m) / 100m;
        return shown.ToString("0.##", CultureInfo.InvariantCulture) + GetUnit(tier);
    }

    private static string GetUnit(int tier)
    {
        if (tier < units.Length)
            return units[tier];

        var index = tier - units.Length;
        // Past "T" the suffix is two letters: tier 5 gives "aa", tier 6 "ab" and tier 31 "ba".
        return ((char)('a' + index / 26)).ToString() + (char)('a' + index % 26);
    }

    public static string ConvertTime(this int seconds)
    {
        // Negative seconds clamp to 0; 3725 gives "1h 2m", and 90000 gives "1d 1h".
        var time = TimeSpan.FromSeconds(Math.Max(seconds, 0));

        if (time.TotalDays >= 1)
            return (int)time.TotalDays + "d " + time.Hours + "h";
        if (time.TotalHours >= 1)
            return time.Hours + "h " + time.Minutes + "m";
        if (time.TotalMinutes >= 1)
            return time.Minutes + "m " + time.Seconds + "s";

        return time.Seconds + "s";
    }

    public static int GetOfflineTime(string savedDateTime)
    {
        if (string.IsNullOrEmpty(savedDateTime))
            return 0;

        // Parses with the current culture, the same one DateTime.ToString uses when skillTime is
        // saved; the result is whole seconds and is negative if the saved time lies ahead.
        return (int)DateTime.Now.Subtract(Convert.ToDateTime(savedDateTime)).TotalSeconds;
    }
}
