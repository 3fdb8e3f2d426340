// Stand-in for the Expression class of the MathParser.org-mXparser package, which is not available here. Only the
// members ExpressionEvaluator calls exist; the arithmetic (+ - * / %, parentheses, unary minus) is handed on to
// System.Data.DataTable.Compute.
using System.Data;
using System.Globalization;

namespace org.mariuszgromada.math.mxparser;

/// <summary>
/// A math expression that can be evaluated.
/// </summary>
public class Expression
{
    private static readonly DataTable s_table = new() { Locale = CultureInfo.InvariantCulture };

    private string _expressionString = string.Empty;
    private bool _syntaxOk = true;
    private string _errorMessage = string.Empty;

    public void setExpressionString(string expressionString)
    {
        _expressionString = expressionString ?? string.Empty;
        _syntaxOk = true;
        _errorMessage = string.Empty;
    }

    /// <summary>
    /// Evaluates the expression. On an error the result is NaN and <see cref="getSyntaxStatus"/> is false.
    /// </summary>
    public double calculate()
    {
        try
        {
            object result;
            lock (s_table)
            {
                result = s_table.Compute(_expressionString, null);
            }
            _syntaxOk = true;
            _errorMessage = string.Empty;
            return Convert.ToDouble(result, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is EvaluateException or SyntaxErrorException or InvalidCastException or FormatException or OverflowException or ArgumentException)
        {
            _syntaxOk = false;
            _errorMessage = ex.Message;
            return double.NaN;
        }
    }

    /// <summary>
    /// True when the last calculation found no error.
    /// </summary>
    public bool getSyntaxStatus()
    {
        return _syntaxOk;
    }

    public string getErrorMessage()
    {
        return _errorMessage;
    }
}
