namespace Ixmeno.Graphics.Text;

using Ixmeno.Geometry;
using System;
using System.Collections.Generic;
using System.Xml;

public partial class TextBuilder
{
    /// <summary>
    /// Background quads are drawn untextured with the default shader, in their vertex colour.
    /// </summary>
    private static readonly Material s_backgroundMaterial = new();

    /// <summary>
    /// Lays the text out in <see cref="Rect"/>. Each laid-out character gives one entry of pass 0,
    /// in text order: Position is its cell (advance width by line height) and Quad its glyph, or
    /// null for whitespace, newlines and other characters with nothing to draw. A character whose
    /// background colour is not transparent is preceded by a pass -1 entry with its background quad.
    /// A line ended by '\n', or empty text, also gives a zero-width newline entry.
    /// </summary>
    public List<TextGeometry> GetGeometry()
    {
        List<TextLine> lines = BuildLines(XmlFormatting);
        var result = new List<TextGeometry>();

        int totalHeight = 0;
        foreach (var line in lines)
            totalHeight += line.LineHeight;

        int y = Rect.Y + Align(lines[0].VAlignment, Rect.Height - totalHeight);
        foreach (var line in lines)
        {
            int x = Rect.X + line.HAlignment switch
            {
                HAlignment.Center => (Rect.Width - line.LineWidth) / 2,
                HAlignment.Right => Rect.Width - line.LineWidth,
                _ => 0,
            };
            foreach (var c in line.Characters)
            {
                x += c.Kerning;
                var cell = new IntRect(x, y, c.BaseSize.X, line.LineHeight);
                if (c.BackColor.A > 0)
                {
                    result.Add(new TextGeometry
                    {
                        Position = cell,
                        Quad = MakeQuad(cell, c.BackColor, Quad.DefaultUVRect, c.ZDepth),
                        Material = s_backgroundMaterial,
                        Pass = -1,
                    });
                }

                Quad? glyph = null;
                if (!c.IsWhitespace && c.BaseSize.X > 0 && c.BaseSize.Y > 0)
                {
                    int charTop = y + Align(line.IAlignment, line.LineHeight - c.FullFontHeight);
                    var glyphRect = new Rect(
                        x + c.Offset.X - c.Padding.Left,
                        charTop + c.Offset.Y - c.Padding.Top,
                        c.BaseSize.X + c.Padding.Left + c.Padding.Right,
                        c.BaseSize.Y + c.Padding.Top + c.Padding.Bottom);
                    glyph = MakeQuad(glyphRect, c.Color, c.UVRect, c.ZDepth);
                }
                result.Add(new TextGeometry { Position = cell, Quad = glyph, Material = c.Material, Pass = 0 });
                x += c.BaseSize.X;
            }
            y += line.LineHeight;
        }

        return result;
    }

    /// <summary>
    /// Gets the size of the laid-out text: the widest line by the sum of the line heights.
    /// </summary>
    public Vector2 MeasureSize()
    {
        return MeasureTextSize(BuildLines(XmlFormatting));
    }

    /// <summary>
    /// Draws the backgrounds and glyphs of <see cref="GetGeometry"/>. With
    /// <see cref="OversizeMode.Clip"/>, drawing is clipped to <see cref="Rect"/>.
    /// </summary>
    public void Draw(GraphicsManager gfx)
    {
        ArgumentNullException.ThrowIfNull(gfx);
        List<TextGeometry> geometry = GetGeometry();

        using var clipper = OversizeMode == OversizeMode.Clip ? gfx.PushClipperIntersect(Rect) : null;
        IMaterial? current = null;
        bool first = true;
        foreach (var item in geometry)
        {
            if (item.Quad is not Quad quad)
                continue;
            if (first || !ReferenceEquals(item.Material, current))
            {
                gfx.SetToMaterial(item.Material);
                current = item.Material;
                first = false;
            }
            gfx.Draw(in quad);
        }
    }

    private static int Align(VAlignment alignment, int freeSpace) => alignment switch
    {
        VAlignment.Center => freeSpace / 2,
        VAlignment.Bottom => freeSpace,
        _ => 0,
    };

    private static Quad MakeQuad(Rect rect, Color color, Rect uvRect, float z)
    {
        var quad = new Quad(rect, color);
        quad.SetUVs(uvRect);
        quad.V1.Location.Z = quad.V2.Location.Z = quad.V3.Location.Z = quad.V4.Location.Z = z;
        return quad;
    }

    /// <summary>
    /// Lays out markup. Elements (names ignore case) change the format of their content:
    /// &lt;color&gt; and &lt;bgcolor&gt; (attributes hex, name, or r g b a on 0..255), &lt;sNN&gt;
    /// (font size NN), &lt;b&gt; and &lt;i&gt; (attribute enable), &lt;font name=""&gt; and
    /// &lt;align h="" v="" i=""&gt; (horizontal, vertical and in-line alignment). &lt;img name=""/&gt;
    /// places an image of <see cref="TextAssetLibrary"/> and &lt;br/&gt; breaks the line. Other
    /// names go to <see cref="CustomXmlHandlers"/>; an unknown element throws.
    /// </summary>
    private void ParseXmlToLines(List<TextLine> lines, XmlReader reader, Stack<TextFormatState> formatStates, int maxWidth)
    {
        char? prevChar = null;
        while (reader.Read())
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    bool isEmpty = reader.IsEmptyElement;
                    var state = new TextFormatState(formatStates.Peek());
                    ApplyXmlElement(lines, reader, state, maxWidth, ref prevChar);
                    if (!isEmpty)
                        formatStates.Push(state);
                    break;
                case XmlNodeType.EndElement:
                    // The outermost state is the builder's own and is never popped.
                    if (formatStates.Count > 1)
                        formatStates.Pop();
                    break;
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    AddTextToLines(lines, reader.Value, formatStates.Peek(), maxWidth, ref prevChar);
                    break;
            }
        }
    }

    private void ApplyXmlElement(List<TextLine> lines, XmlReader reader, TextFormatState state, int maxWidth, ref char? prevChar)
    {
        string name = reader.LocalName;
        var sizeMatch = SIZE_RE.Match(name);
        if (sizeMatch.Success)
        {
            // Markup sizes are scaled like the builder's own FontSize.
            state.FontSize = Mathx.Max((int)(int.Parse(sizeMatch.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) * FontScale), 1);
            return;
        }

        switch (name.ToLowerInvariant())
        {
            case "color":
                state.Color = ParseColor(reader);
                break;
            case "bgcolor":
                state.BackgroundColor = ParseColor(reader);
                break;
            case "b":
                ToggleFontStyle(ref state.Style, FontStyle.Bold, reader);
                break;
            case "i":
                ToggleFontStyle(ref state.Style, FontStyle.Italic, reader);
                break;
            case "font":
                string fontName = reader.GetAttribute("name") ?? throw new InvalidOperationException("A <font> element needs a name attribute.");
                if (!TextAssetLibrary.TryGetFont(fontName, out var font))
                    throw new InvalidOperationException($"No font named \"{fontName}\" is in the {nameof(TextAssetLibrary)}.");
                state.Font = font;
                break;
            case "align":
                if (reader.GetAttribute("h") is string h)
                    state.HAlignment = Enum.Parse<HAlignment>(h, true);
                if (reader.GetAttribute("v") is string v)
                    state.VAlignment = Enum.Parse<VAlignment>(v, true);
                if (reader.GetAttribute("i") is string i)
                    state.IAlignment = Enum.Parse<VAlignment>(i, true);
                break;
            case "br":
                AddNewLine(lines, state);
                prevChar = null;
                break;
            case "img":
                AddCharToLines(lines, GetImageChar(reader, state), state, maxWidth);
                prevChar = null;
                break;
            default:
                if (!CustomXmlHandlers.TryGetValue(name, out var handler))
                    throw new InvalidOperationException($"Unknown text markup element <{name}>.");
                if (handler(reader) is string text)
                    AddTextToLines(lines, text, state, maxWidth, ref prevChar);
                break;
        }
    }

    /// <summary>
    /// An image is laid out like a character. A proportional image is as tall as a line of the
    /// current font and keeps its aspect ratio; any other keeps its sprite size.
    /// </summary>
    private static TextChar GetImageChar(XmlReader reader, TextFormatState state)
    {
        string imageName = reader.GetAttribute("name") ?? throw new InvalidOperationException("An <img> element needs a name attribute.");
        if (!TextAssetLibrary.TryGetImage(imageName, out var sprite, out bool proportionalSize))
            throw new InvalidOperationException($"No image named \"{imageName}\" is in the {nameof(TextAssetLibrary)}.");

        IntVector2 size;
        if (proportionalSize)
        {
            int height = state.Font.GetLineHeight(state.FontSize, state.Style);
            int width = sprite.Size.Y > 0 ? (int)MathF.Round(sprite.Size.X * height / sprite.Size.Y) : 0;
            size = new IntVector2(width, height);
        }
        else
        {
            size = new IntVector2((int)MathF.Round(sprite.Size.X), (int)MathF.Round(sprite.Size.Y));
        }

        return new TextChar(null, sprite.UVRect, size, default, IntVector2.Zero, 0, size.Y, state.ZDepth, sprite,
            sprite.VertexColor, state.BackgroundColor, false, state.FontSize, state.Style);
    }
}
