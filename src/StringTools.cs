/*
 * Converts strings to and from a quoted literal form with backslash escapes. FormatString quotes
 * and escapes a string only when ShouldFormat finds whitespace, control, quote or backslash
 * characters, or when forced. DeformatString reverses that and also accepts the @"..." verbatim
 * form. EscapeForXml is a separate helper for XML text.
 */
namespace Ixmeno;
using System.IO;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

public static class StringTools
{
	#region Formatting

	public static string DeformatString(string s)
	{
		if (s == null)
			throw new ArgumentNullException(nameof(s));

		string r = s.Trim();
		// Verbatim form strips the leading @" and the trailing quote and collapses doubled quotes,
		// so @"a""b" yields a"b.
		if (r.StartsWith("@\"", StringComparison.Ordinal) && r.EndsWith("\"", StringComparison.Ordinal))
		{
			r = r.Substring(2, r.Length - 3);
			r = r.Replace("\"\"", "\"");
			return r;
		}

		if (r.StartsWith("\"", StringComparison.Ordinal) && r.EndsWith("\"", StringComparison.Ordinal))
		{
			var sr = new StringReader(r);
			var sb = new StringBuilder(r.Length);

			Span<char> span = stackalloc char[4];

			// Tracks whether the reader is inside quotes; several quoted segments separated by
			// whitespace are allowed, so "ab" "cd" yields abcd.
			bool quoted = false;

			while (sr.Peek() != -1)
			{
				char c = (char)sr.Read();
				if (quoted)
				{
					if (c == '"')
						quoted = false;
					else if (c == '\\')
					{
						// The escape letter is lowercased, so \N is read as a newline just like
						// \n.
						c = Char.ToLower((char)sr.Read());
						if (c == '"')
							sb.Append('\"');
						else if (c == '\\')
							sb.Append('\\');
						else if (c == 'a')
							sb.Append('\a');
						else if (c == 'b')
							sb.Append('\b');
						else if (c == 'f')
							sb.Append('\f');
						else if (c == 'n')
							sb.Append('\n');
						else if (c == 'r')
							sb.Append('\r');
						else if (c == 't')
							sb.Append('\t');
						else if (c == 'v')
							sb.Append('\v');
						else if (c == '0')
							sb.Append('\0');
						else if (c == 'u')
						{
							sr.Read(span);
							char hexChar = (char)Int32.Parse(span, NumberStyles.HexNumber);
							sb.Append(hexChar);
						}
						else
							throw new ArgumentException($"Escape sequence \"\\{c}\" not recognized in string \"{s}\".");
					}
					else
					{
						if (c == '\n')
						{
							throw new ArgumentException("Carriage return characters are not permitted inside of quoted regions in string \"" + s + "\".");
						}

                        sb.Append(c);
					}
				}
				else
				{
                    if (c == '"')
                        quoted = true;
                    else if (!Char.IsWhiteSpace(c))
                        throw new ArgumentException("Only whitespace characters are allowed outside of quoted regions in string \"" + s + "\".");
				}
			}

			return sb.ToString();
		}

		// Input not wrapped in quotes is returned trimmed but otherwise unchanged.
		return r;
	}

	public static string FormatString(string s, bool forceFormat = false, bool includeQuotes = true)
	{
		if (s == null)
			throw new ArgumentNullException(nameof(s));

		// An empty string contains none of the characters ShouldFormat looks for, so without
		// forceFormat it comes back empty rather than as a pair of quotes.
		if (forceFormat || ShouldFormat(s))
		{
			var sb = new StringBuilder(s.Length);
			if (includeQuotes)
				sb.Append("\"");

			// Each escape written here is one that DeformatString reads back.
			foreach (char c in s)
			{
				if (c == '"')
					sb.Append("\\\"");
				else if (c == '\\')
					sb.Append("\\\\");
				else if (c == '\a')
					sb.Append("\\a");
				else if (c == '\b')
					sb.Append("\\b");
				else if (c == '\f')
					sb.Append("\\f");
				else if (c == '\n')
					sb.Append("\\n");
				else if (c == '\r')
					sb.Append("\\r");
				else if (c == '\t')
					sb.Append("\\t");
				else if (c == '\v')
					sb.Append("\\v");
				else if (c == '\0')
					sb.Append("\\0");
				else
					sb.Append(c);
			}

            if (includeQuotes)
                sb.Append("\"");

			return sb.ToString();
		}

		return s;
	}

	public static string EscapeForXml(string str)
	{
		return SecurityElement.Escape(str);
	}

	#endregion

	#region Utility

	private static bool ShouldFormat(IEnumerable<char> s)
	{
		foreach (char c in s)
		{
			if (Char.IsWhiteSpace(c) || c == '\a' || c == '\b' || c == '\t' || c == '\n'
				|| c == '\v' || c == '\f' || c == '\r' || c == '"' || c == '\\')
				return true;
		}

		return false;
	}

	#endregion
}
