using Ixmeno.IO;

namespace Ixmeno.ObjectText;

/// <summary>
/// Reads ObjectText text into nodes. A file is a group without braces: one <c>Name = value</c> entry per line (or
/// separated by commas). A value is a group <c>{ Name = value … }</c>, a list <c>( value, value … )</c> (a trailing
/// comma is ignored), a reference <c>&amp;path</c> (from the root of the tree), a quoted string in the
/// <see cref="StringTools.FormatString"/> form, bare text up to <c>, ) } ;</c> or the end of the line (parentheses
/// inside it nest), or nothing, which is a void node. A value in parentheses that is followed by more text, such as
/// <c>(&amp;Width)*2</c>, is bare text. <c>;</c> starts a comment that runs to the end of the line.
/// </summary>
internal sealed class OTParser
{
    private readonly string _text;
    private readonly AbsolutePath? _file;
    private int _pos;
    private int _line = 1;
    private int _char = 1;

    private OTParser(string text, AbsolutePath? file)
    {
        _text = text;
        _file = file;
    }

    public static OTFileNode ParseFile(string text, AbsolutePath? file)
    {
        var parser = new OTParser(text, file);
        var root = new OTFileNode(file);
        parser.ParseEntries(root, null);
        return root;
    }

    /// <summary>
    /// Parses the text of one value, as <see cref="OTNode.GetDefiningText"/> gives it.
    /// </summary>
    public static OTNode ParseValue(string text, AbsolutePath? file)
    {
        var parser = new OTParser(text, file);
        parser.SkipNewlines();
        OTNode node = parser.ParseValue();
        parser.SkipNewlines();
        OTToken rest = parser.Next(true);
        if (!rest.IsEndOfFile)
        {
            throw parser.Error(rest.Position, $"Expected the end of the value, found {Describe(rest)}.");
        }
        return node;
    }

    #region Grammar

    private void ParseEntries(OTGroupNode group, OTToken? opening)
    {
        while (true)
        {
            OTToken token = Next(false);
            if (token.IsEndOfFile)
            {
                if (opening is null)
                {
                    return;
                }
                throw Error(opening.Value.Position, "Missing '}' for the group that starts here.");
            }
            if (token.Text is "\n" or ",")
            {
                continue;
            }
            if (opening is not null && token.Text == "}")
            {
                return;
            }
            if (!IsQuoted(token) && token.Text is "=" or "(" or ")" or "{" or "}" or "&")
            {
                throw Error(token.Position, $"Expected a name, found {Describe(token)}.");
            }
            string name = Unquote(token);
            if (group.Contains(name))
            {
                throw Error(token.Position, $"Duplicate name \"{name}\".");
            }
            OTToken equals = Next(false);
            if (equals.IsEndOfFile || equals.Text != "=")
            {
                throw Error(equals.Position, $"Expected '=' after \"{name}\", found {Describe(equals)}.");
            }
            group.AddChild(ParseValue(), name);

            var state = Save();
            OTToken after = Next(true);
            if (!after.IsEndOfFile && after.Text is not ("\n" or "," or "}"))
            {
                throw Error(after.Position, $"Expected the end of the line after the value of \"{name}\", found {Describe(after)}.");
            }
            Restore(state);
        }
    }

    private OTNode ParseValue()
    {
        var state = Save();
        OTToken token = Next(true);
        if (token.IsEndOfFile || token.Text is "\n" or "," or ")" or "}")
        {
            Restore(state);
            return new OTVoidNode();
        }
        switch (token.Text)
        {
            case "{":
                var group = new OTGroupNode();
                ParseEntries(group, token);
                return group;
            case "(":
                return ParseList(state, token);
            case "&":
                OTToken path = Next(true);
                if (path.IsEndOfFile || (!IsQuoted(path) && path.Text is "\n" or "," or "(" or ")" or "{" or "}" or "&"))
                {
                    throw Error(path.Position, $"Expected a path after '&', found {Describe(path)}.");
                }
                return new OTReferenceNode(Unquote(path));
            default:
                return new OTFieldNode(Unquote(token));
        }
    }

    private OTNode ParseList((int, int, int) start, OTToken opening)
    {
        var list = new OTListNode();
        while (true)
        {
            SkipNewlines();
            var state = Save();
            if (Next(true).Text == ")")
            {
                break;
            }
            Restore(state);
            list.AddChild(ParseValue(), string.Empty);
            SkipNewlines();
            OTToken separator = Next(true);
            if (separator.IsEndOfFile)
            {
                throw Error(opening.Position, "Missing ')' for the list that starts here.");
            }
            if (separator.Text == ")")
            {
                break;
            }
            if (separator.Text != ",")
            {
                throw Error(separator.Position, $"Expected ',' or ')' in the list, found {Describe(separator)}.");
            }
        }

        // More text after the closing parenthesis makes the whole value bare text, such as an expression.
        var end = Save();
        OTToken after = Next(true);
        Restore(end);
        if (after.IsEndOfFile || after.Text is "\n" or "," or ")" or "}")
        {
            return list;
        }
        Restore(start);
        SkipBlanks();
        return new OTFieldNode(ReadBare(true));
    }

    private string Unquote(OTToken token)
    {
        if (!IsQuoted(token))
        {
            return token.Text;
        }
        try
        {
            return StringTools.DeformatString(token.Text);
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            throw Error(token.Position, ex.Message);
        }
    }

    private static bool IsQuoted(OTToken token)
    {
        return token.Text.StartsWith('"') || token.Text.StartsWith("@\"", StringComparison.Ordinal);
    }

    private static string Describe(OTToken token)
    {
        return token.IsEndOfFile ? "the end of the text" : token.Text == "\n" ? "the end of the line" : $"'{token.Text}'";
    }

    private FormatException Error(LineCharPosition position, string message)
    {
        return new FormatException(_file is null ? $"{position}: {message}" : $"{(string)_file}:{position}: {message}");
    }

    #endregion

    #region Tokens

    private bool AtEnd => _pos >= _text.Length;
    private char Current => _text[_pos];
    private LineCharPosition Position => new(_line, _char);

    private char PeekAt(int offset) => _pos + offset < _text.Length ? _text[_pos + offset] : '\0';

    private (int, int, int) Save() => (_pos, _line, _char);

    private void Restore((int, int, int) state) => (_pos, _line, _char) = state;

    private void Advance()
    {
        if (_text[_pos] == '\n')
        {
            _line++;
            _char = 1;
        }
        else
        {
            _char++;
        }
        _pos++;
    }

    /// <summary>
    /// Skips spaces and comments, but not line ends.
    /// </summary>
    private void SkipBlanks()
    {
        while (!AtEnd)
        {
            if (Current == ';')
            {
                while (!AtEnd && Current != '\n')
                {
                    Advance();
                }
            }
            else if (Current != '\n' && char.IsWhiteSpace(Current))
            {
                Advance();
            }
            else
            {
                return;
            }
        }
    }

    private void SkipNewlines()
    {
        while (true)
        {
            var state = Save();
            OTToken token = Next(true);
            if (token.IsEndOfFile || token.Text != "\n")
            {
                Restore(state);
                return;
            }
        }
    }

    /// <summary>
    /// Reads the next token: a line end, a punctuation character, a quoted string (with its quotes) or bare text.
    /// In a value, '=' is text; in a name, bare text also stops at '=', '(', '{', '&amp;' and '"'.
    /// </summary>
    private OTToken Next(bool inValue)
    {
        SkipBlanks();
        LineCharPosition position = Position;
        if (AtEnd)
        {
            return new OTToken(null!, position);
        }
        char c = Current;
        if (c == '"' || (c == '@' && PeekAt(1) == '"'))
        {
            return new OTToken(ReadQuoted(position), position);
        }
        if (c is '\n' or ',' or '(' or ')' or '{' or '}' or '&' || (!inValue && c == '='))
        {
            Advance();
            return new OTToken(c.ToString(), position);
        }
        return new OTToken(ReadBare(inValue), position);
    }

    private string ReadBare(bool inValue)
    {
        int start = _pos;
        int depth = 0;
        while (!AtEnd)
        {
            char c = Current;
            if (c is '\n' or ';')
            {
                break;
            }
            if (inValue)
            {
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    if (depth == 0)
                    {
                        break;
                    }
                    depth--;
                }
                else if (depth == 0 && c is ',' or '}')
                {
                    break;
                }
            }
            else if (c is '=' or ',' or '(' or ')' or '{' or '}' or '&' or '"')
            {
                break;
            }
            Advance();
        }
        return _text[start.._pos].TrimEnd();
    }

    /// <summary>
    /// Reads a quoted string with its quotes: a verbatim <c>@"…"</c>, or <c>"…"</c> parts with escapes, where parts
    /// on one line separated by spaces belong together.
    /// </summary>
    private string ReadQuoted(LineCharPosition position)
    {
        int start = _pos;
        if (Current == '@')
        {
            Advance();
            Advance();
            while (true)
            {
                if (AtEnd)
                {
                    throw Error(position, "Missing '\"' at the end of the string that starts here.");
                }
                if (Current == '"')
                {
                    Advance();
                    if (AtEnd || Current != '"')
                    {
                        return _text[start.._pos];
                    }
                }
                Advance();
            }
        }
        while (true)
        {
            Advance();
            while (true)
            {
                if (AtEnd || Current == '\n')
                {
                    throw Error(position, "Missing '\"' at the end of the string that starts here.");
                }
                char c = Current;
                Advance();
                if (c == '"')
                {
                    break;
                }
                if (c == '\\' && !AtEnd && Current != '\n')
                {
                    Advance();
                }
            }
            var state = Save();
            while (!AtEnd && Current != '\n' && char.IsWhiteSpace(Current))
            {
                Advance();
            }
            if (AtEnd || Current != '"')
            {
                Restore(state);
                return _text[start.._pos];
            }
        }
    }

    #endregion
}
