/*
 * Shared Swiss German (de-CH) culture for formatting and parsing.
 */
using System.Globalization;

namespace Torvilix.ToolChain;

public static class DateTimeInfoConstants
{
    public static readonly IFormatProvider SwissInfo = CultureInfo.GetCultureInfo("de-CH");
}
