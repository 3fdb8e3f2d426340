using Ixmeno.Geometry;
using Ixmeno.Graphics.Text;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Quick.WidgetModifiers;

namespace Ixmeno.Gui.Quick;

/// <summary>
/// The modifiers callers give to quick gui widgets. The ones with arguments compare by value, so a
/// call with the same arguments in the next frame reuses its widget.
/// </summary>
public static class QuickWidgetModifiers
{
	/// <summary>
	/// Puts the widget into the docked children of the current layout, at the given edge.
	/// </summary>
	public static IQuickWidgetModifier<Widget> Dock(DockMode dockMode) => new DockModifier(dockMode);
	public static IQuickWidgetModifier<Widget> Width(float width) => new WidthModifier(width);
	public static IQuickWidgetModifier<Widget> Height(float height) => new HeightModifier(height);
	/// <summary>
	/// The width in percent of the parent's width.
	/// </summary>
	public static IQuickWidgetModifier<Widget> PercentileWidth(float percent) => new PercentileWidthModifier(percent);
	/// <summary>
	/// The space between the children of a layout region.
	/// </summary>
	public static IQuickWidgetModifier<LayoutBox<Widget, Widget>> WidgetPadding(float x = 0, float y = 0) => new WidgetPaddingModifier(x, y);
	/// <summary>
	/// The auto width is at least this wide.
	/// </summary>
	public static IQuickWidgetModifier<Widget> MinAutoWidth(float minWidth) => new MinAutoWidthModifier(minWidth);
	public static IQuickWidgetModifier<Widget> MaxAutoWidth(float maxWidth) => new MaxAutoWidthModifier(maxWidth);
	public static IQuickWidgetModifier<Widget> DisableAutoWidth { get; } = new SimpleModifier<Widget>(w => w.AutoSize.AutoWidthMode = AutoSizeMode.None);
	public static IQuickWidgetModifier<Widget> DisableAutoHeight { get; } = new SimpleModifier<Widget>(w => w.AutoSize.AutoHeightMode = AutoSizeMode.None);
	public static IQuickWidgetModifier<Widget> AutoWidth { get; } = new SimpleModifier<Widget>(w => w.AutoSize.AutoWidthMode = AutoSizeMode.Enable);
	public static IQuickWidgetModifier<Label> TextAlignLeft { get; } = new SimpleModifier<Label>(l => l.TextRenderer.HAlignment = HAlignment.Left);
	public static IQuickWidgetModifier<ScrollBar> MinValue(float minValue) => new MinValueModifier(minValue);
	public static IQuickWidgetModifier<ScrollBar> MaxValue(float maxValue) => new MaxValueModifier(maxValue);
	/// <summary>
	/// The step of the arrow buttons.
	/// </summary>
	public static IQuickWidgetModifier<ScrollBar> IncrementAmount(float amount) => new IncrementAmountModifier(amount);
	/// <summary>
	/// The step of a click beside the paddle.
	/// </summary>
	public static IQuickWidgetModifier<ScrollBar> PageSize(float pageSize) => new PageSizeModifier(pageSize);
	/// <summary>
	/// Writes the value over the bar, formatted with ValueTextFormat.
	/// </summary>
	public static IQuickWidgetModifier<ScrollBar> ShowValueText { get; } = new SimpleModifier<ScrollBar>(b => ValueLabel.Get(b).SelfActive = true);
	/// <summary>
	/// A .NET number format for the value text, such as "0.00".
	/// </summary>
	public static IQuickWidgetModifier<ScrollBar> ValueTextFormat(string format) => new ValueTextFormatModifier(format);

	/// <summary>
	/// True when the modifier docks its widget, which then goes into the docked children.
	/// </summary>
	internal static bool IsDock(IQuickWidgetModifier modifier) => modifier is DockModifier;

	/// <summary>
	/// A modifier without arguments: one instance exists, so equality is identity.
	/// </summary>
	private sealed class SimpleModifier<TWidget> : IQuickWidgetModifier<TWidget> where TWidget : Widget
	{
		private readonly Action<TWidget> _apply;

		public SimpleModifier(Action<TWidget> apply) => _apply = apply;

		public void Apply(TWidget widget) => _apply(widget);
	}

	private sealed record DockModifier(DockMode DockMode) : IQuickWidgetModifier<Widget>
	{
		public void Apply(Widget widget) => widget.DockMode = DockMode;
	}

	private sealed record WidthModifier(float Width) : IQuickWidgetModifier<Widget>
	{
		public void Apply(Widget widget) => widget.Width = Width;
	}

	private sealed record HeightModifier(float Height) : IQuickWidgetModifier<Widget>
	{
		public void Apply(Widget widget) => widget.Height = Height;
	}

	private sealed record PercentileWidthModifier(float Percent) : IQuickWidgetModifier<Widget>
	{
		public void Apply(Widget widget) => widget.PercentileWidth = Percent;
	}

	private sealed record WidgetPaddingModifier(float X, float Y) : IQuickWidgetModifier<LayoutBox<Widget, Widget>>
	{
		public void Apply(LayoutBox<Widget, Widget> widget) => widget.Children.WidgetPadding = new Vector2(X, Y);
	}

	private sealed record MinAutoWidthModifier(float MinWidth) : IQuickWidgetModifier<Widget>
	{
		/// <summary>
		/// The desired size becomes the larger of the old one and this width.
		/// </summary>
		public void Apply(Widget widget)
		{
			var minSize = new MinWidthProvider(MinWidth);
			IDesiredSizeProvider? old = widget.AutoSize.DesiredSizeProvider;
			widget.AutoSize.DesiredSizeProvider = old == null ? minSize : new DesiredSizeMultiProvider(DesiredSizeMultiOperation.Max, old, minSize);
		}
	}

	private sealed record MaxAutoWidthModifier(float MaxWidth) : IQuickWidgetModifier<Widget>
	{
		public void Apply(Widget widget) => widget.AutoSize.MaxWidth = MaxWidth;
	}

	private sealed record MinValueModifier(float MinValue) : IQuickWidgetModifier<ScrollBar>
	{
		public void Apply(ScrollBar widget) => widget.MinValue = MinValue;
	}

	private sealed record MaxValueModifier(float MaxValue) : IQuickWidgetModifier<ScrollBar>
	{
		public void Apply(ScrollBar widget) => widget.MaxValue = MaxValue;
	}

	private sealed record IncrementAmountModifier(float Amount) : IQuickWidgetModifier<ScrollBar>
	{
		public void Apply(ScrollBar widget) => widget.IncrementAmount = Amount;
	}

	private sealed record PageSizeModifier(float PageSize) : IQuickWidgetModifier<ScrollBar>
	{
		public void Apply(ScrollBar widget) => widget.PageSize = PageSize;
	}

	private sealed record ValueTextFormatModifier(string Format) : IQuickWidgetModifier<ScrollBar>
	{
		public void Apply(ScrollBar widget) => ValueLabel.Get(widget).Format = Format;
	}

	/// <summary>
	/// A fixed desired width and no desired height.
	/// </summary>
	private sealed class MinWidthProvider : IDesiredSizeProvider
	{
		public MinWidthProvider(float width) => DesiredScreenWidth = width;

		public float DesiredScreenWidth { get; }
		public float DesiredScreenHeight => 0;
		public event EventHandler<EventArgs>? DesiredScreenWidthPotentiallyChanged { add { } remove { } }
		public event EventHandler<EventArgs>? DesiredScreenHeightPotentiallyChanged { add { } remove { } }
	}

	/// <summary>
	/// The value text of a scroll bar: a label over the whole bar, hidden until ShowValueText,
	/// that follows the value.
	/// </summary>
	private sealed class ValueLabel : Label
	{
		private readonly ScrollBar _bar;
		private string _format = "";

		private ValueLabel(ScrollBar bar)
		{
			_bar = bar;
			AnchorRect = AnchorPresets.Fill;
			SelfActive = false;
			TextRenderer.FontSize = 12;
			bar.ValueChanged += (_, _) => Refresh();
			Refresh();
		}

		public string Format
		{
			get => _format;
			set
			{
				_format = value ?? "";
				Refresh();
			}
		}

		/// <summary>
		/// The bar's value label, added on first use.
		/// </summary>
		public static ValueLabel Get(ScrollBar bar)
		{
			ValueLabel? label = bar.Children.OfType<ValueLabel>().FirstOrDefault();
			if(label == null)
			{
				label = new ValueLabel(bar);
				bar.Children.Add(label);
			}
			return label;
		}

		private void Refresh()
			=> Text = _bar.Value.ToString(_format);
	}
}
