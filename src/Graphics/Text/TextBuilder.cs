/*
 * Lays out a string into lines of per-glyph records. BuildLines copies the builder's settings into
 * a TextFormatState, then feeds the text one character at a time, either directly or through an
 * XML fragment reader that keeps a stack of format states. Each glyph goes onto the last line.
 * Under Wrap or Ellipses, a line that grows wider than Rect.Width is split at whitespace or
 * truncated with EllipsesText. A '\n' closes the line with a zero-width newline glyph that carries
 * the font's line height, and TextLine keeps running width and height totals that splitting and
 * truncation adjust in place.
 */
namespace Ixmeno.Graphics.Text;

using Ixmeno.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml;

public partial class TextBuilder
{
    /// <summary>
    /// Matches an 's' or 'S' followed only by digits and captures the digits, so "s24" captures
    /// "24".
    /// </summary>
    private static readonly Regex SIZE_RE = new("^s([0-9]+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    /// <summary>
    /// Fragment conformance lets the markup hold several top-level elements and bare text.
    /// CloseInput disposes the wrapped StringReader together with the XmlReader.
    /// </summary>
    private static readonly XmlReaderSettings XML_READER_SETTINGS = new()
    {
        ConformanceLevel = ConformanceLevel.Fragment,
        IgnoreComments = true,
        CloseInput = true,
    };

    private string p_text;
    public string Text
    {
        get => p_text;
        // MemberNotNull lets the constructor's assignment through Text count as initializing
        // p_text for nullable analysis; null throws.
        [MemberNotNull(nameof(p_text))] set => p_text = value ?? throw new ArgumentNullException(nameof(value));
    }

    public bool XmlFormatting { get; set; }
    public IntRect Rect { get; set; }
    public Color Color { get; set; } = Color.White;
    public Color BackgroundColor { get; set; } = Color.TransparentWhite;
    private Font p_font = Font.Default;
    public Font Font
    {
        get => p_font;
        set => p_font = value ?? throw new ArgumentNullException(nameof(value));
    }
    /// <summary>
    /// The size actually used is FontSize * FontScale, truncated and at least 1; see
    /// TextFormatState.
    /// </summary>
    public int FontSize { get; set; } = 16;
    public float FontScale { get; set; } = 1;
    public float ZDepth { get; set; }
    public FontStyle FontStyle { get; set; }
    public HAlignment HAlignment { get; set; }
    public VAlignment VAlignment { get; set; }
    public VAlignment InternalLineAlignment { get; set; } = VAlignment.Bottom;
    public OversizeMode OversizeMode { get; set; }
    public string EllipsesText { get; set; } = "...";
    public CharacterMask CharacterMask { get; set; }

    public TextBuilder(string text, IntRect rect)
    {
        Text = text;
        Rect = rect;
    }

    /// <summary>
    /// A zero-size rect at loc; its width of 0 limits lines only under Wrap or Ellipses.
    /// </summary>
    public TextBuilder(string text, IntVector2 loc) : this(text, new IntRect(in loc, in IntVector2.Zero)) { }

    /// <summary>
    /// Static, so handlers registered here are shared by every TextBuilder instance.
    /// </summary>
    public static Dictionary<string, TextXmlHandler> CustomXmlHandlers { get; } = new Dictionary<string, TextXmlHandler>();

    [SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Allow extlib to read.")]
    public struct TextGeometry
    {
        public IntRect Position;
        public Quad? Quad;
        public IMaterial Material;
        public int Pass;
    }

    private List<TextLine> BuildLines(bool xmlFormatting)
    {
        var lines = new List<TextLine>();

        var formatState = new TextFormatState(this);

        // Only Wrap and Ellipses bound the width. Other modes use int.MaxValue, so no line can
        // exceed it and none is split or truncated.
        int maxWidth = OversizeMode is OversizeMode.Wrap or OversizeMode.Ellipses ? Rect.Width : int.MaxValue;

        if (!xmlFormatting)
        {
            // No previous character exists yet to kern against.
            char? prevChar = default;
            AddTextToLines(lines, Text, formatState, maxWidth, ref prevChar);
        }
        else
        {
            using var reader = XmlReader.Create(new StringReader(Text), XML_READER_SETTINGS);
            var formatStates = new Stack<TextFormatState>();
            formatStates.Push(formatState);

            ParseXmlToLines(lines, reader, formatStates, maxWidth);
        }

        // Empty text or a trailing '\n' leaves the last line empty. A newline glyph gives that
        // line the font's height so it still counts, so "ab\n" yields two measured lines.
        TextLine currentLine = GetCurrentLine(lines);
        if (currentLine.Characters.Count == 0)
        {
            AddNewlineCharacter(currentLine, formatState);
        }

        return lines;
    }

    private void AddTextToLines(List<TextLine> curLines, string text, TextFormatState formatState, int maxWidth, ref char? prevChar)
    {
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];

            // The mask runs before the '\n' test, so it can create or remove line breaks.
            if (CharacterMask is not null) c = CharacterMask(c);

            if (c == '\n')
            {
                AddNewLine(curLines, formatState);
                // Clearing prevChar stops kerning between the last glyph of one line and the first
                // of the next.
                prevChar = null;
            }
            else
            {
                var textChar = GetTextChar(c, prevChar, formatState);
                AddCharToLines(curLines, textChar, formatState, maxWidth);
                prevChar = c;
            }
        }
    }

    private void AddCharToLines(List<TextLine> curLines, TextChar c, TextFormatState formatState, int maxWidth)
    {
        TextLine curLine = GetCurrentLine(curLines);

        // After truncation this line takes no more glyphs; text is dropped until a new line is
        // started.
        if (curLine.HasEllipses) return;

        curLine.AddCharacter(c, formatState.HAlignment, formatState.VAlignment, formatState.IAlignment);

        // Checked after every glyph, so overflow is handled as soon as the last line passes
        // maxWidth.
        if (curLine.LineWidth > maxWidth)
        {
            if (OversizeMode == OversizeMode.Ellipses)
            {
                curLine.TruncateWithEllipses(maxWidth, EllipsesText, formatState);
            }
            else
            {
                // Returns null when nothing can move, as with a single non-whitespace glyph wider
                // than maxWidth, and the line stays too wide.
                var excessLine = curLine.SplitLineAtWidth(maxWidth);
                if (excessLine is not null)
                {
                    curLines.Add(excessLine);
                }
            }
        }
    }

    private static void AddNewLine(List<TextLine> curLines, TextFormatState formatState)
    {
        TextLine curLine = GetCurrentLine(curLines);
        AddNewlineCharacter(curLine, formatState);
        curLines.Add(new TextLine());
    }

    /// <summary>
    /// Builds a glyph from the space's metrics with zero width, no horizontal padding and no
    /// kerning. It adds the font's line height to the line but takes no horizontal room.
    /// </summary>
    private static void AddNewlineCharacter(TextLine line, TextFormatState formatState)
    {
        formatState.Font.GetCharacterInfo(0, ' ', out var uvRect, out var baseSize, out var padding, out var offset, formatState.FontSize, formatState.Style);
        baseSize.X = 0;
        padding.Left = 0;
        padding.Right = 0;
        TextChar newlineChar = new(
            '\n',
            uvRect,
            baseSize,
            padding,
            offset,
            0,
            formatState.Font.GetLineHeight(formatState.FontSize, formatState.Style),
            formatState.ZDepth,
            formatState.Font.Texture,
            formatState.Color,
            formatState.BackgroundColor,
            true,
            formatState.FontSize,
            formatState.Style);

        line.AddCharacter(newlineChar, formatState.HAlignment, formatState.VAlignment, formatState.IAlignment);
    }

    private static TextLine GetCurrentLine(List<TextLine> curLines)
    {
        if (curLines.Count == 0)
        {
            TextLine newLine = new();
            curLines.Add(newLine);
            return newLine;
        }

        return curLines[^1];
    }

    private static TextChar GetTextChar(char c, char? prevChar, TextFormatState formatState)
    {
        bool ignoreWhitespace = false;

        // A zero-width space becomes a space of width 0. Because ' ' counts as whitespace, it
        // serves as a wrap point that takes no room.
        if (c == '\u200B')
        {
            c = ' ';
            ignoreWhitespace = true;
        }

        formatState.Font.GetCharacterInfo(0, c, out var uvRect, out var baseSize, out var padding, out var offset, formatState.FontSize, formatState.Style);

        if (ignoreWhitespace)
        {
            baseSize.X = 0;
        }

        // prevChar is the character before any zero-width-space remapping, while c is the remapped
        // one.
        int kerning = formatState.Font.GetKerningValue(0, prevChar, c, formatState.FontSize, formatState.Style);

        return new TextChar(
            c,
            uvRect,
            baseSize,
            padding,
            offset,
            kerning,
            formatState.Font.GetLineHeight(formatState.FontSize, formatState.Style),
            formatState.ZDepth,
            formatState.Font.Texture,
            formatState.Color,
            formatState.BackgroundColor,
            char.IsWhiteSpace(c) && c != '\u00A0', // do not auto-ignore non-breaking space characters
            formatState.FontSize,
            formatState.Style);
    }

    /// <summary>
    /// Accepts true/yes/1/y and false/no/0/n, case-insensitive for the letters. Anything else,
    /// including padded text, throws.
    /// </summary>
    private static bool ParseBool(string str)
    {
        if (str.Equals("true", StringComparison.OrdinalIgnoreCase) ||
            str.Equals("yes", StringComparison.OrdinalIgnoreCase) ||
            str.Equals("1", StringComparison.Ordinal) ||
            str.Equals("y", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (str.Equals("false", StringComparison.OrdinalIgnoreCase) ||
            str.Equals("no", StringComparison.OrdinalIgnoreCase) ||
            str.Equals("0", StringComparison.Ordinal) ||
            str.Equals("n", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        throw new InvalidOperationException($"Unable to parse boolean from string \"{str}\".");
    }

    /// <summary>
    /// Attribute precedence is hex, then name, then separate r, g, b, a channels. Channels are
    /// 0-255 numbers parsed with invariant culture and scaled to 0-1. A missing color channel is 0
    /// and a missing alpha is opaque, so r="255" b="51" gives (1, 0, 0.2, 1).
    /// </summary>
    private static Color ParseColor(XmlReader reader)
    {
        string hex = reader.GetAttribute("hex");
        if (hex != null)
        {
            return Color.FromHex(hex);
        }

        string name = reader.GetAttribute("name");
        if (name != null)
        {
            return Color.NamedColors[name];
        }

        var rStr = reader.GetAttribute("r");
        var gStr = reader.GetAttribute("g");
        var bStr = reader.GetAttribute("b");
        var aStr = reader.GetAttribute("a");

        float r = rStr is not null ? (float.Parse(rStr, CultureInfo.InvariantCulture) / 255f) : 0.0f;
        float g = gStr is not null ? (float.Parse(gStr, CultureInfo.InvariantCulture) / 255f) : 0.0f;
        float b = bStr is not null ? (float.Parse(bStr, CultureInfo.InvariantCulture) / 255f) : 0.0f;
        float a = aStr is not null ? (float.Parse(aStr, CultureInfo.InvariantCulture) / 255f) : 1.0f;

        return new Color(r, g, b, a);
    }

    private static void ToggleFontStyle(ref FontStyle curStyle, FontStyle parameter, XmlReader reader)
    {
        string enableStr = reader.GetAttribute("enable");
        // A missing enable attribute means on; enable="no" clears the style bit instead.
        bool enable = enableStr == null || ParseBool(enableStr);
        if (enable)
        {
            curStyle |= parameter;
        }
        else
        {
            curStyle &= ~parameter;
        }
    }

    /// <summary>
    /// Width is the widest line and height the sum of line heights: lines of 80x20 and 120x24 give
    /// (120, 44).
    /// </summary>
    private static Vector2 MeasureTextSize(List<TextLine> lines)
    {
        int maxWidth = 0, height = 0;

        foreach (var line in lines)
        {
            maxWidth = Mathx.Max(maxWidth, line.LineWidth);
            height += line.LineHeight;
        }

        return new(maxWidth, height);
    }

    /// <summary>
    /// Formatting in effect at a point in the text. The copy constructor gives a nested scope its
    /// own instance to change without touching the enclosing one.
    /// </summary>
    private class TextFormatState
    {
        public Font Font;
        public float ZDepth;
        public Color Color;
        public Color BackgroundColor;
        public int FontSize;
        public FontStyle Style;
        public HAlignment HAlignment;
        public VAlignment VAlignment;
        public VAlignment IAlignment;

        public TextFormatState(TextBuilder builder)
        {
            Font = builder.Font;
            ZDepth = builder.ZDepth;
            Color = builder.Color;
            BackgroundColor = builder.BackgroundColor;
            // Example: FontSize 16 with FontScale 0.5 gives 8; with 0.01 the product truncates to
            // 0 and is clamped to 1.
            FontSize = Mathx.Max((int)(builder.FontSize * builder.FontScale), 1);
            Style = builder.FontStyle;
            HAlignment = builder.HAlignment;
            VAlignment = builder.VAlignment;
            IAlignment = builder.InternalLineAlignment;
        }

        public TextFormatState(TextFormatState formatState)
        {
            Font = formatState.Font;
            ZDepth = formatState.ZDepth;
            Color = formatState.Color;
            BackgroundColor = formatState.BackgroundColor;
            FontSize = formatState.FontSize;
            Style = formatState.Style;
            HAlignment = formatState.HAlignment;
            VAlignment = formatState.VAlignment;
            IAlignment = formatState.IAlignment;
        }
    }

    /// <summary>
    /// One laid-out line. LineWidth is the sum of BaseSize.X + Kerning over its glyphs, and
    /// LineHeight is their largest FullFontHeight. Methods that add, remove or resize glyphs adjust
    /// LineWidth themselves rather than summing it again.
    /// </summary>
    private class TextLine
    {
        private readonly List<TextChar> _characters = new();

        public TextLine()
        {
            // AsReadOnly wraps the list, so Characters reflects later changes to _characters.
            Characters = this._characters.AsReadOnly();
        }

        public ReadOnlyCollection<TextChar> Characters { get; }
        public HAlignment HAlignment { get; private set; }
        public VAlignment VAlignment { get; private set; }
        public VAlignment IAlignment { get; private set; }
        public int LineWidth { get; private set; }
        public int LineHeight { get; private set; }
        public bool HasEllipses { get; private set; }

        /// <summary>
        /// A null alignment leaves the line's current one in place, so the last non-null value
        /// given wins; ellipsis glyphs pass null.
        /// </summary>
        public void AddCharacter(TextChar character, HAlignment? hAlignment, VAlignment? vAlignment, VAlignment? iAlignment)
        {
            this._characters.Add(character);
            this.LineWidth += character.BaseSize.X + character.Kerning;
            this.LineHeight = Mathx.Max(this.LineHeight, character.FullFontHeight);
            if (hAlignment is not null)
            {
                this.HAlignment = (HAlignment)hAlignment;
            }
            if (vAlignment is not null)
            {
                this.VAlignment = (VAlignment)vAlignment;
            }
            if (iAlignment is not null)
            {
                this.IAlignment = (VAlignment)iAlignment;
            }
        }

        /// <summary>
        /// Prefers the rightmost whitespace whose preceding text fits. Glyphs after it move to a
        /// new line, and the whitespace stays behind with zero width. Failing that, it breaks at
        /// the first glyph that overflows. Example: "ab cd" with 10-wide glyphs and width 35 breaks
        /// at the space, so "cd" moves down and this line drops from 50 to 20.
        /// </summary>
        public TextLine SplitLineAtWidth(int width)
        {
            int lastWhitespaceIndex = this.FindLastWhitespaceBeforeWidth(width);
            if (lastWhitespaceIndex >= 0)
            {
                TextChar culprit = this._characters[lastWhitespaceIndex];
                var lastLine = new TextLine();
                for (int i = lastWhitespaceIndex + 1; i < this._characters.Count; i++)
                {
                    TextChar curChar = this._characters[i];
                    this.LineWidth -= curChar.BaseSize.X + curChar.Kerning;
                    // The first moved glyph loses its kerning, since the glyph it was kerned
                    // against stays on this line.
                    if (i == lastWhitespaceIndex + 1)
                    {
                        curChar.Kerning = 0;
                    }

                    lastLine.AddCharacter(curChar, this.HAlignment, this.VAlignment, this.IAlignment);
                }

                this._characters.RemoveRange(lastWhitespaceIndex + 1, this._characters.Count - (lastWhitespaceIndex + 1));
                this.LineWidth -= culprit.BaseSize.X + culprit.Kerning;
                culprit.BaseSize.X = 0; // strip whitespace off the end of the line
                culprit.Kerning = 0;
                // TextChar is a struct, so the modified copy must be written back into the list.
                this._characters[lastWhitespaceIndex] = culprit;

                // Height can drop once taller glyphs have moved out. The whitespace glyph remains,
                // so Max has input.
                this.RecalculateHeight();
                return lastLine;
            }

            int exceedingWidthCharIndex = this.FindFirstCharacterExceedingWidth(width);
            // When found, the index is at least 1, so this line also keeps a glyph for
            // RecalculateHeight.
            if (exceedingWidthCharIndex >= 0)
            {
                var lastLine = new TextLine();
                for (int i = exceedingWidthCharIndex; i < this._characters.Count; i++)
                {
                    TextChar curChar = this._characters[i];
                    this.LineWidth -= curChar.BaseSize.X + curChar.Kerning;
                    if (i == exceedingWidthCharIndex)
                    {
                        curChar.Kerning = 0;
                    }

                    lastLine.AddCharacter(curChar, this.HAlignment, this.VAlignment, this.IAlignment);
                }

                this._characters.RemoveRange(exceedingWidthCharIndex, this._characters.Count - exceedingWidthCharIndex);

                this.RecalculateHeight();
                return lastLine;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Appends the ellipsis glyphs, kerned against what precedes them. It then deletes glyphs
        /// just before the ellipsis until the line fits or only the ellipsis is left. Example,
        /// ignoring kerning: six 10-wide glyphs plus three 5-wide dots at maxWidth 50 go 75, 65,
        /// 55, 45, leaving three glyphs and the dots.
        /// </summary>
        public void TruncateWithEllipses(int maxWidth, string ellipses, TextFormatState formatState)
        {
            foreach (var c in ellipses)
            {
                char? prevChar = this._characters.Count > 0 ? this._characters[^1].Char : null;
                TextChar newChar = GetTextChar(c, prevChar, formatState);
                this.AddCharacter(newChar, null, null, null);
            }

            while (this.LineWidth > maxWidth && this._characters.Count > ellipses.Length)
            {
                int i = this._characters.Count - ellipses.Length - 1;
                this.LineWidth -= this._characters[i].BaseSize.X + this._characters[i].Kerning;
                this._characters.RemoveAt(i);
            }

            // Makes AddCharToLines drop any further glyphs for this line.
            this.HasEllipses = true;
        }

        private void RecalculateHeight()
        {
            this.LineHeight = this._characters.Max(tc => tc.FullFontHeight);
        }

        private int FindLastWhitespaceBeforeWidth(int width)
        {
            // Walks backward from the line's end, so curWidth becomes the width up to character
            // i, not counting i itself.
            int curWidth = this.LineWidth;
            for (int i = this._characters.Count - 1; i >= 0; i--)
            {
                TextChar c = this._characters[i];
                curWidth -= c.BaseSize.X + c.Kerning;
                // The whitespace itself may run past width, since splitting zeroes its width.
                if (c.IsWhitespace && curWidth <= width)
                {
                    return i;
                }
            }

            return -1;
        }

        private int FindFirstCharacterExceedingWidth(int width)
        {
            int curWidth = default;
            for (int i = 0; i < this._characters.Count; i++)
            {
                TextChar c = this._characters[i];
                curWidth += c.BaseSize.X + c.Kerning;
                // Skipping index 0 keeps at least one glyph on the line, so a glyph wider than the
                // limit is not split off leaving this line empty.
                if (i > 0 && curWidth > width)
                {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// Per-glyph layout record. BaseSize and Kerning stay writable so a line can zero them when
    /// stripping whitespace or breaking; the other fields are fixed at creation.
    /// </summary>
    private struct TextChar
    {
        public readonly char? Char;
        public readonly Rect UVRect;
        public IntVector2 BaseSize;
        public readonly GlyphPadding Padding;
        public readonly IntVector2 Offset;
        public int Kerning;
        public readonly int FullFontHeight;
        public readonly float ZDepth;
        public readonly IMaterial Material;
        public readonly Color Color;
        public readonly Color BackColor;
        public readonly bool IsWhitespace;
        public readonly int FontSize;
        public readonly FontStyle FontStyle;

        public TextChar(char? chr, Rect uvRect, IntVector2 baseSize, GlyphPadding padding, IntVector2 offset, int kerning, int fullFontHeight, float zDepth, IMaterial material, Color color, Color backColor, bool isWhitespace, int fontSize, FontStyle fontStyle)
        {
            Char = chr;
            UVRect = uvRect;
            BaseSize = baseSize;
            Padding = padding;
            Offset = offset;
            Kerning = kerning;
            FullFontHeight = fullFontHeight;
            ZDepth = zDepth;
            Material = material;
            Color = color;
            BackColor = backColor;
            IsWhitespace = isWhitespace;
            FontSize = fontSize;
            FontStyle = fontStyle;
        }
    }
}
