/*
 * Turns the text of an OT field node into a number of the requested type. References to other
 * field nodes are first replaced by their values, each found by calling Evaluate again. Percent,
 * degree and radian suffixes are then rewritten as plain numbers. Only text that still does not
 * parse as a double goes to mXparser, whose results are cached by expression text; each thread has
 * its own parser.
 */
using Ixmeno.ObjectText;
using Ixmeno.Pooling;
using System.Runtime.Caching;
using org.mariuszgromada.math.mxparser;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Ixmeno.Serialization.ObjectText;
internal static class ExpressionEvaluator
{
    /// <remarks>
    /// Not using "ThreadStatic" because that doesn't seem to run the initializer a second time for a new thread.
    /// </remarks>
    private static readonly ThreadLocal<Expression> s_exp = new(() => new Expression());

    public static T Evaluate<T>(OTFieldNode node)
    {
        node = node ?? throw new ArgumentNullException(nameof(node));

        string str = ReplaceReferences(node);

        str = ReplaceSuffixes(str);

        double num;
        // Plain numbers skip both the cache and the parser, and invariant culture keeps "." as the
        // decimal separator whatever the thread's culture is.
        if (!double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
        {
            // The MemoryCache indexer returns null for a missing key, which fails the pattern and
            // falls through to the parser.
            if (s_cache[str] is double result)
            {
                num = result;
            }
            else
            {
                var exp = s_exp.Value!;
                exp.setExpressionString(str);
                num = exp.calculate();
                // The syntax status is checked after calculate, and a false status becomes a
                // DeserializeException with the parser's message and the node's path.
                if (!exp.getSyntaxStatus())
                {
                    throw new DeserializeException($"Error evaluating math expression at path \"{node.PathWithFile}\": {exp.getErrorMessage()}");
                }
                // Each entry expires one minute after it is added.
                s_cache.Add(str, num, DateTimeOffset.Now + TimeSpan.FromMinutes(1));
            }
        }

        T val = (T)Convert.ChangeType(num, typeof(T));
        // For integer targets Convert rounds, so the value is converted back and compared: 2.5 as
        // int becomes 2, and 2.0 differs from 2.5, so the expression is rejected; a value outside
        // the type's range makes Convert.ChangeType throw OverflowException first.
        switch (Type.GetTypeCode(typeof(T)))
        {
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
                {
                    double num2 = Convert.ToDouble(val);
                    if (!num2.Equals(num))
                    {
                        throw new DeserializeException($"Math expression at path \"{node.PathWithFile}\" evaluated to {num} which is not compatible with the desired type '{typeof(T).Name}'");
                    }
                    break;
                }
        }

        return val;
    }

    /// <remarks>
    /// Ref strings start with the "(&" symbols and end with the ")" symbol.
    /// </remarks>
    private static string ReplaceReferences(OTFieldNode node)
    {
        using var tempStrBuilder = TempStringBuilder.Alloc(node.Value, out var str);
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] == '(' && i < str.Length - 1 && str[i + 1] == '&')
            {
                // For "(&a/b)*2": i is 0 and j stops at the ")" at 5, so refLength is 4 ("&a/b")
                // and refPath is "a/b". If that evaluates to 3, the text becomes "(3)*2", and i
                // then moves past the value and the ")".
                int j;
                for (j = i + 1; j < str.Length && str[j] != ')'; j++) ;
                int refLength = j - i - 1;
                string refPath = str.ToString(i + 2, refLength - 1);
                // The path is resolved from the node's parent, and a missing parent or a target
                // that is not a field node raises DeserializeException.
                var refNode = node.Parent?.FindAtPath(refPath, true) as OTFieldNode;
                if (refNode is null)
                {
                    throw new DeserializeException($"Reference '{refPath}' in expression at path '{node.PathWithFile}' does not refer to a field node.");
                }
                var refVal = Evaluate<double>(refNode);
                var refValText = refVal.ToString("R", CultureInfo.InvariantCulture);
                str.Remove(i + 1, refLength);
                str.Insert(i + 1, refValText);
                i += refValText.Length + 2;
            }
        }
        return str.ToString();
    }

    /// <remarks>
    /// Note that Regex is comparable in performance to mXparser, so instead of using expression string replacement here maybe it's better to make extension functions
    /// for mXparser that handle them.
    /// </remarks>
    private static readonly Regex s_percentRE = new(@"([0-9]*\.?[0-9]+)%", RegexOptions.Compiled);
    private static readonly Regex s_degreesRE = new(@"([0-9]*\.?[0-9]+)d", RegexOptions.Compiled);
    private static readonly Regex s_radiansRE = new(@"([0-9]*\.?[0-9]+)r", RegexOptions.Compiled);
    private static string ReplaceSuffixes(string str)
    {
        // "50%" becomes 0.5 and "90d" becomes 90/360·τ ≈ 1.5707963267948966, while an "r" suffix
        // is simply dropped; the "R" format keeps the double exact when the text is parsed again.
        str = s_percentRE.Replace(str, match => (double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) / 100).ToString("R", CultureInfo.InvariantCulture));
        str = s_degreesRE.Replace(str, match => (double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) / 360 * Math.Tau).ToString("R", CultureInfo.InvariantCulture));
        str = s_radiansRE.Replace(str, match => match.Groups[1].Value);
        return str;
    }

    /// <remarks>
    /// Could use a more efficient cache but this should be sufficient for now.
    /// </remarks>
    private static readonly MemoryCache s_cache = new("ExpressionEvaluator");
}
