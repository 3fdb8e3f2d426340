using System.Globalization;

namespace Ixmeno.Gui;

/// <summary>
/// Character filters for common text fields.
/// </summary>
public static class CharFilters
{
    /// <summary>
    /// Drops line breaks, which keeps a field to one line.
    /// </summary>
    public static readonly CharFilter NonNewline = c => c is '\n' or '\r' ? null : c;

    /// <summary>
    /// Lets only digits through.
    /// </summary>
    public static readonly CharFilter UnsignedInteger = c => char.IsAsciiDigit(c) ? c : null;

    /// <summary>
    /// Lets digits and the minus sign through.
    /// </summary>
    public static readonly CharFilter SignedInteger = c => char.IsAsciiDigit(c) || c == '-' ? c : null;

    /// <summary>
    /// Lets digits, signs, the decimal point (also that of the current culture) and the exponent
    /// letter through, so any number a float or decimal is written as can be typed.
    /// </summary>
    public static readonly CharFilter SignedDecimal = c =>
        char.IsAsciiDigit(c) || c is '-' or '+' or '.' or 'e' or 'E' || CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Contains(c) ? c : null;
}
