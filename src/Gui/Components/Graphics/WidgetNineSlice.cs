using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Rects;
using Ixmeno.Serialization;

namespace Ixmeno.Gui.Components.Graphics;

/// <summary>
/// Draws a frame of nine sprites over its rect provider's rect: four corners of the border sizes,
/// four edges between them and the centre. It is also the rect inside the borders, and wants the
/// borders as its desired size.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WidgetNineSlice : WidgetComponent, IRectProvider, IDesiredSizeProvider
{
    // Piece order in the arrays below.
    const int TopLeft = 0, Top = 1, TopRight = 2, Left = 3, Center = 4, Right = 5, BottomLeft = 6, Bottom = 7, BottomRight = 8;

    readonly SimpleRectProvider[] _pieceRects = new SimpleRectProvider[9];
    readonly GuiSprite[] _pieces = new GuiSprite[9];
    readonly SimpleRectProvider _innerRect;

    NineSliceFlags p_flags;
    Borders p_borders;
    Borders p_bleed;

    public event EventHandler<RectEventArgs> ScreenRectChanged
    {
        add => _innerRect.ScreenRectChanged += value;
        remove => _innerRect.ScreenRectChanged -= value;
    }
    public event EventHandler<RectEventArgs> ScreenRectLocationChanged
    {
        add => _innerRect.ScreenRectLocationChanged += value;
        remove => _innerRect.ScreenRectLocationChanged -= value;
    }
    public event EventHandler<RectEventArgs> ScreenRectSizeChanged
    {
        add => _innerRect.ScreenRectSizeChanged += value;
        remove => _innerRect.ScreenRectSizeChanged -= value;
    }
    public event EventHandler<EventArgs>? DesiredScreenWidthPotentiallyChanged;
    public event EventHandler<EventArgs>? DesiredScreenHeightPotentiallyChanged;

    public WidgetNineSlice(IRectProvider rectProvider)
    {
        if(rectProvider == null)
            throw new ArgumentNullException(nameof(rectProvider));
        RectProvider = rectProvider;
        _innerRect = new SimpleRectProvider(Rect.Zero, this);
        for(int i = 0; i < 9; i++)
        {
            _pieceRects[i] = new SimpleRectProvider(Rect.Zero);
            _pieces[i] = new GuiSprite(_pieceRects[i]);
        }
        // The centre is drawn first and the corners last, so edges and corners cover its rim.
        foreach(int piece in new[] { Center, Top, Left, Right, Bottom, TopLeft, TopRight, BottomLeft, BottomRight })
            _renderNode.Add(_pieces[piece].LeafNode);
        RectProvider.ScreenRectChanged += OnRectChanged;
        RefreshPieces();
        RefreshFlags();
    }

    /// <summary>
    /// The outer rect the frame is drawn over.
    /// </summary>
    public IRectProvider RectProvider { get; }

    [Serialize(Optional = true)]
    public NineSliceFlags Flags
    {
        get => p_flags;
        set
        {
            if(value != p_flags)
            {
                p_flags = value;
                RefreshFlags();
            }
        }
    }

    /// <summary>
    /// The widths of the frame's edges, in UI units.
    /// </summary>
    [Serialize(Optional = true)]
    public Borders Borders
    {
        get => p_borders;
        set
        {
            if(value != p_borders)
            {
                p_borders = value;
                RefreshPieces();
                DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
                DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// How far the drawn frame reaches out past the rect on each side. The inner rect does not
    /// move.
    /// </summary>
    [Serialize(Optional = true)]
    public Borders Bleed
    {
        get => p_bleed;
        set
        {
            if(value != p_bleed)
            {
                p_bleed = value;
                RefreshPieces();
            }
        }
    }

    [Serialize(Optional = true, ReadContentOnly = true)]
    public GuiSprite CenterSprite => _pieces[Center];

    public Rect ScreenRect => _innerRect.ScreenRect;

    public float DesiredScreenWidth => p_borders.Left + p_borders.Right;

    public float DesiredScreenHeight => p_borders.Top + p_borders.Bottom;

    /// <summary>
    /// Gives all eight edge and corner pieces the look of the sprite.
    /// </summary>
    public void CopyBordersFrom(ISprite sprite)
    {
        for(int i = 0; i < 9; i++)
        {
            if(i != Center)
                _pieces[i].CopyFrom(sprite);
        }
    }

    public void CopySettingsFrom(WidgetNineSlice other)
    {
        if(other == null)
            throw new ArgumentNullException(nameof(other));
        base.CopySettingsFrom(other);
        for(int i = 0; i < 9; i++)
            _pieces[i].CopySettingsFrom(other._pieces[i]);
        Borders = other.Borders;
        Bleed = other.Bleed;
        Flags = other.Flags;
    }

    void OnRectChanged(object? sender, RectEventArgs e) => RefreshPieces();

    void RefreshPieces()
    {
        Rect rect = RectProvider.ScreenRect;
        Rect outer = p_bleed.ExtendRect(rect);
        Rect inner = p_borders.ShrinkRect(outer);
        float[] xs = { outer.Left, inner.Left, inner.Right, outer.Right };
        float[] ys = { outer.Top, inner.Top, inner.Bottom, outer.Bottom };
        for(int row = 0; row < 3; row++)
        {
            for(int column = 0; column < 3; column++)
                _pieceRects[row * 3 + column].ScreenRect = Rect.FromEdges(xs[column], ys[row], xs[column + 1], ys[row + 1]);
        }
        _innerRect.ScreenRect = p_borders.ShrinkRect(rect);
    }

    void RefreshFlags()
    {
        bool left = (p_flags & NineSliceFlags.Left) != 0;
        bool top = (p_flags & NineSliceFlags.Top) != 0;
        bool right = (p_flags & NineSliceFlags.Right) != 0;
        bool bottom = (p_flags & NineSliceFlags.Bottom) != 0;
        _pieces[Center].LeafNode.IsEnabled = (p_flags & NineSliceFlags.Center) != 0;
        _pieces[Left].LeafNode.IsEnabled = left;
        _pieces[Top].LeafNode.IsEnabled = top;
        _pieces[Right].LeafNode.IsEnabled = right;
        _pieces[Bottom].LeafNode.IsEnabled = bottom;
        _pieces[TopLeft].LeafNode.IsEnabled = top && left;
        _pieces[TopRight].LeafNode.IsEnabled = top && right;
        _pieces[BottomLeft].LeafNode.IsEnabled = bottom && left;
        _pieces[BottomRight].LeafNode.IsEnabled = bottom && right;
    }
}
