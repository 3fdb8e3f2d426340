using System.Diagnostics.CodeAnalysis;
using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.RenderTrees;
using Ixmeno.Graphics.Text;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Text;

/// <summary>
/// Lays out and draws a text inside a rect, less its padding, in UI units. The text is its own or
/// follows a text provider. It gives its natural size as desired size (with wrapping, the height
/// for the current width) and the laid-out text as contents bounds, relative to the rect and not
/// moved by the offset.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetTextRenderer : WidgetComponent, IModifiableTextProvider, IDesiredSizeProvider, IContentsBoundsProvider
{
    readonly DelegatedRenderNode _textNode;

    /// <summary>
    /// The laid-out text in layout space, whose origin is the top-left of the padded rect: the
    /// geometry to draw, the cell of each character (pass 0) and the caret before each character
    /// and after the last. Null while it has to be made again.
    /// </summary>
    List<TextBuilder.TextGeometry>? _geometry;
    readonly List<Rect> _cells = new();
    readonly List<Rect> _carets = new();
    Rect _textBounds;
    Vector2 _layoutSize;
    Vector2? _naturalSize;

    string p_text = "";
    ITextProvider? p_textProvider;
    IRectProvider p_rectProvider;
    Font? p_font;
    Color p_color = Color.White;
    Color p_backgroundColor = Color.Zero;
    int p_fontSize = 16;
    FontStyle p_fontStyle;
    HAlignment p_hAlignment;
    VAlignment p_vAlignment;
    OversizeMode p_oversizeMode;
    bool p_xmlFormatting;
    Borders p_padding;
    CharacterMask? p_characterMask;

    public event EventHandler<ValueChangedEventArgs<string>>? TextChanged;
    public event EventHandler<EventArgs>? DesiredScreenWidthPotentiallyChanged;
    public event EventHandler<EventArgs>? DesiredScreenHeightPotentiallyChanged;
    public event EventHandler<EventArgs>? ContentsBoundsPotentiallyChanged;

    /// <param name="rectProvider">The rect the text is laid out in.</param>
    public WidgetTextRenderer(IRectProvider rectProvider)
    {
        _textNode = new DelegatedRenderNode(OnRender);
        _renderNode.Add(_textNode);
        RectProvider = rectProvider;
    }

    #region Text

    /// <summary>
    /// The text. Setting it while a TextProvider is set lasts until the provider's text changes.
    /// </summary>
    [Serialize(Optional = true)]
    public string Text
    {
        get => p_text;
        set
        {
            if(value == null)
                throw new ArgumentNullException(nameof(value));
            if(value != p_text)
            {
                string oldText = p_text;
                p_text = value;
                InvalidateLayout();
                TextChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldText, value));
            }
        }
    }

    /// <summary>
    /// A provider whose text is shown and followed; null keeps the last text.
    /// </summary>
    public ITextProvider? TextProvider
    {
        get => p_textProvider;
        set
        {
            if(value != p_textProvider)
            {
                if(p_textProvider != null)
                    WeakEventHandler.Unsubscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, nameof(ITextProvider.TextChanged), OnProvidedTextChanged);
                p_textProvider = value;
                if(p_textProvider != null)
                {
                    WeakEventHandler.Subscribe<ITextProvider, ValueChangedEventArgs<string>>(p_textProvider, nameof(ITextProvider.TextChanged), OnProvidedTextChanged);
                    Text = p_textProvider.Text;
                }
            }
        }
    }

    #endregion

    #region Settings

    /// <summary>
    /// The rect the text is laid out in, before the padding.
    /// </summary>
    public IRectProvider RectProvider
    {
        get => p_rectProvider;
        [MemberNotNull(nameof(p_rectProvider))]
        set
        {
            if(value == null)
                throw new ArgumentNullException(nameof(value));
            if(value != p_rectProvider)
            {
                if(p_rectProvider != null)
                    WeakEventHandler.Unsubscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectChanged);
                p_rectProvider = value;
                WeakEventHandler.Subscribe<IRectProvider, RectEventArgs>(p_rectProvider, nameof(IRectProvider.ScreenRectChanged), OnScreenRectChanged);
                OnScreenRectChanged(p_rectProvider, new RectEventArgs(p_rectProvider.ScreenRect, null));
            }
        }
    }

    /// <summary>
    /// Moves the drawn text, e.g. by the negative scroll values of a scroll box. Null for none.
    /// </summary>
    public IValueProvider<Vector2>? OffsetProvider { get; set; }

    /// <summary>
    /// The font; null uses <see cref="Font.Default"/>.
    /// </summary>
    public Font? Font
    {
        get => p_font;
        set => SetSetting(ref p_font, value);
    }

    [Serialize(Optional = true)]
    public Color Color
    {
        get => p_color;
        set => SetSetting(ref p_color, value);
    }

    [Serialize(Optional = true)]
    public Color BackgroundColor
    {
        get => p_backgroundColor;
        set => SetSetting(ref p_backgroundColor, value);
    }

    [Serialize(Optional = true)]
    public int FontSize
    {
        get => p_fontSize;
        set => SetSetting(ref p_fontSize, value);
    }

    [Serialize(Optional = true)]
    public FontStyle FontStyle
    {
        get => p_fontStyle;
        set => SetSetting(ref p_fontStyle, value);
    }

    [Serialize(Optional = true)]
    public HAlignment HAlignment
    {
        get => p_hAlignment;
        set => SetSetting(ref p_hAlignment, value);
    }

    [Serialize(Optional = true)]
    public VAlignment VAlignment
    {
        get => p_vAlignment;
        set => SetSetting(ref p_vAlignment, value);
    }

    [Serialize(Optional = true)]
    public OversizeMode OversizeMode
    {
        get => p_oversizeMode;
        set => SetSetting(ref p_oversizeMode, value);
    }

    /// <summary>
    /// True to read the text as <see cref="TextBuilder"/> markup.
    /// </summary>
    [Serialize(Optional = true)]
    public bool XmlFormatting
    {
        get => p_xmlFormatting;
        set => SetSetting(ref p_xmlFormatting, value);
    }

    /// <summary>
    /// The room between the rect and the text.
    /// </summary>
    [Serialize(Optional = true)]
    public Borders Padding
    {
        get => p_padding;
        set => SetSetting(ref p_padding, value);
    }

    /// <summary>
    /// True to cut the drawn text off at the rect.
    /// </summary>
    [Serialize(Optional = true)]
    public bool Clip { get; set; }

    /// <summary>
    /// Replaces each character before it is laid out, e.g. for passwords; null for none.
    /// </summary>
    public CharacterMask? CharacterMask
    {
        get => p_characterMask;
        set => SetSetting(ref p_characterMask, value);
    }

    #endregion

    #region Sizes

    public float DesiredScreenWidth => GetNaturalSize().X + p_padding.Left + p_padding.Right;

    public float DesiredScreenHeight
    {
        get
        {
            // Wrapped text is as tall as it gets at the current width.
            float height;
            if(p_oversizeMode == OversizeMode.Wrap)
            {
                EnsureLayout();
                height = _textBounds.Height;
            }
            else
                height = GetNaturalSize().Y;
            return height + p_padding.Top + p_padding.Bottom;
        }
    }

    public Rect ContentsBounds
    {
        get
        {
            EnsureLayout();
            Rect bounds = _textBounds;
            bounds.X += p_padding.Left;
            bounds.Y += p_padding.Top;
            return p_padding.ExtendRect(bounds);
        }
    }

    #endregion

    public void CopySettingsFrom(WidgetTextRenderer other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        Font = other.Font;
        Color = other.Color;
        BackgroundColor = other.BackgroundColor;
        FontSize = other.FontSize;
        FontStyle = other.FontStyle;
        HAlignment = other.HAlignment;
        VAlignment = other.VAlignment;
        OversizeMode = other.OversizeMode;
        XmlFormatting = other.XmlFormatting;
        Padding = other.Padding;
        Clip = other.Clip;
        CharacterMask = other.CharacterMask;
    }

    /// <summary>
    /// Gets the caret before the character at index (or after the last one for the text's
    /// length) as a zero-width rect as tall as its line, in screen units with the offset applied.
    /// </summary>
    public Rect GetCaretRect(int index)
    {
        EnsureLayout();
        Rect caret = _carets[Math.Clamp(index, 0, _carets.Count - 1)];
        return ToScreen(caret);
    }

    /// <summary>
    /// Gets the caret index nearest to a screen point: on the line nearest to it, the caret
    /// nearest to it.
    /// </summary>
    internal int GetCaretIndexAtPoint(Vector2 screenPoint)
    {
        EnsureLayout();
        Vector2 point = screenPoint - GetTextOrigin();
        int best = 0;
        float bestDY = float.MaxValue, bestDX = float.MaxValue;
        for(int i = 0; i < _carets.Count; i++)
        {
            Rect caret = _carets[i];
            float dy = point.Y < caret.Top ? caret.Top - point.Y : point.Y >= caret.Bottom ? point.Y - caret.Bottom : 0;
            float dx = MathF.Abs(point.X - caret.X);
            if(dy < bestDY || (dy == bestDY && dx < bestDX))
            {
                best = i;
                bestDY = dy;
                bestDX = dx;
            }
        }
        return best;
    }

    /// <summary>
    /// Gets the first and last caret index on the laid-out line of the caret at index.
    /// </summary>
    internal (int first, int last) GetLineCaretRange(int index)
    {
        EnsureLayout();
        index = Math.Clamp(index, 0, _carets.Count - 1);
        float top = _carets[index].Top;
        int first = index, last = index;
        while(first > 0 && _carets[first - 1].Top == top)
            first--;
        while(last < _carets.Count - 1 && _carets[last + 1].Top == top)
            last++;
        return (first, last);
    }

    /// <summary>
    /// Gets the screen cell of each laid-out character from start up to end, without those that
    /// take no room.
    /// </summary>
    internal IEnumerable<Rect> GetCharacterRects(int start, int end)
    {
        EnsureLayout();
        end = Math.Min(end, _cells.Count);
        for(int i = Math.Max(start, 0); i < end; i++)
        {
            if(_cells[i].Width > 0)
                yield return ToScreen(_cells[i]);
        }
    }

    void OnProvidedTextChanged(object? sender, ValueChangedEventArgs<string> e) => Text = e.NewValue;

    void OnScreenRectChanged(object? sender, RectEventArgs e)
    {
        _textNode.Bounds = p_rectProvider.ScreenRect;
        bool sizeChanged = e.OldRect is not Rect oldRect || e.NewRect is not Rect newRect ||
            oldRect.Width != newRect.Width || oldRect.Height != newRect.Height;
        if(sizeChanged)
        {
            // The layout is made again for the new size when next needed; the alignment moves the
            // text within the rect, and wrapping changes its height.
            _geometry = null;
            if(p_oversizeMode == OversizeMode.Wrap)
                DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
            ContentsBoundsPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    void SetSetting<T>(ref T field, T value)
    {
        if(!EqualityComparer<T>.Default.Equals(field, value))
        {
            field = value;
            InvalidateLayout();
        }
    }

    void InvalidateLayout()
    {
        _geometry = null;
        _naturalSize = null;
        DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        ContentsBoundsPotentiallyChanged?.Invoke(this, EventArgs.Empty);
    }

    Rect GetInnerRect() => p_padding.ShrinkRect(p_rectProvider.ScreenRect);

    Vector2 GetTextOrigin() => GetInnerRect().TopLeftCorner + (OffsetProvider?.Value ?? Vector2.Zero);

    Rect ToScreen(Rect rect)
    {
        Vector2 origin = GetTextOrigin();
        return new Rect(rect.X + origin.X, rect.Y + origin.Y, rect.Width, rect.Height);
    }

    TextBuilder CreateBuilder(IntRect rect, OversizeMode oversizeMode) => new TextBuilder(p_text, rect)
    {
        Font = p_font ?? Font.Default,
        Color = p_color,
        BackgroundColor = p_backgroundColor,
        FontSize = p_fontSize,
        FontStyle = p_fontStyle,
        HAlignment = p_hAlignment,
        VAlignment = p_vAlignment,
        OversizeMode = oversizeMode,
        XmlFormatting = p_xmlFormatting,
        CharacterMask = p_characterMask
    };

    /// <summary>
    /// The size of the text laid out without any width limit.
    /// </summary>
    Vector2 GetNaturalSize()
    {
        _naturalSize ??= CreateBuilder(new IntRect(0, 0, 0, 0), OversizeMode.None).MeasureSize();
        return _naturalSize.Value;
    }

    void EnsureLayout()
    {
        Rect inner = GetInnerRect();
        var size = new Vector2(MathF.Max(inner.Width, 0), MathF.Max(inner.Height, 0));
        if(_geometry != null && size == _layoutSize)
            return;
        _layoutSize = size;
        _geometry = CreateBuilder(new IntRect(0, 0, (int)size.X, (int)size.Y), p_oversizeMode).GetGeometry();

        // The builder gives one pass-0 entry per laid-out character, in text order, and always at
        // least one (an empty line still has its newline entry).
        _cells.Clear();
        foreach(TextBuilder.TextGeometry item in _geometry)
        {
            if(item.Pass == 0)
                _cells.Add(item.Position);
        }
        _textBounds = _cells[0];
        foreach(Rect cell in _cells)
            _textBounds = Rect.BoundRects(_textBounds, cell);

        // The caret before a character is at its cell's left edge; after the last character it is
        // at the trailing newline entry if there is one, else at the last cell's right edge.
        _carets.Clear();
        for(int i = 0; i <= p_text.Length; i++)
        {
            if(i < _cells.Count)
                _carets.Add(new Rect(_cells[i].X, _cells[i].Y, 0, _cells[i].Height));
            else
            {
                Rect last = _cells[^1];
                _carets.Add(new Rect(last.Right, last.Y, 0, last.Height));
            }
        }
    }

    void OnRender(GraphicsManager gfx, Color colorScale)
    {
        EnsureLayout();
        Vector2 origin = GetTextOrigin();
        Rect? clipRect = p_oversizeMode == OversizeMode.Clip ? GetInnerRect() : Clip ? p_rectProvider.ScreenRect : null;
        using var clipper = clipRect is Rect clip ? gfx.PushClipperIntersect((IntRect)Root!.TransformToPixels(clip)) : null;

        IMaterial? current = null;
        bool first = true;
        foreach(TextBuilder.TextGeometry item in _geometry!)
        {
            if(item.Quad is not Quad quad)
                continue;
            MoveAndTint(ref quad.V1, origin, colorScale);
            MoveAndTint(ref quad.V2, origin, colorScale);
            MoveAndTint(ref quad.V3, origin, colorScale);
            MoveAndTint(ref quad.V4, origin, colorScale);
            if(first || !ReferenceEquals(item.Material, current))
            {
                gfx.SetToMaterial(item.Material);
                current = item.Material;
                first = false;
            }
            gfx.Draw(in quad);
        }
    }

    static void MoveAndTint(ref Vertex vertex, Vector2 offset, Color colorScale)
    {
        vertex.Location.X += offset.X;
        vertex.Location.Y += offset.Y;
        vertex.Color *= colorScale;
    }
}
