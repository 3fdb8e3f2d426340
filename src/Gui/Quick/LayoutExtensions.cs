using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Gui.Quick.WidgetTypes;
using static Ixmeno.Gui.Quick.QuickWidgetModifiers;

namespace Ixmeno.Gui.Quick;

/// <summary>
/// Layout regions for quick guis. The widgets declared inside the using block of a region go into
/// it.
/// </summary>
public static class LayoutExtensions
{
	/// <summary>
	/// The width of the label of an inline label layout.
	/// </summary>
	private const float InlineLabelWidth = 100;

	/// <summary>
	/// An invisible box, sized to its contents, whose children sit 2 units apart.
	/// </summary>
	private static readonly QuickWidgetType<LayoutBox> RegionType = new(() =>
	{
		var box = new LayoutBox();
		box.NineSlice.Flags = NineSliceFlags.None;
		box.InputBlockMode = InputBlockMode.Auto;
		box.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
		box.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
		box.Children.WidgetPadding = new(2, 2);
		return box;
	});

	/// <summary>
	/// A box whose children are placed by the layout algorithm, until the result is disposed.
	/// </summary>
	public static IDisposable LayoutRegion(this IQuickGui gui, ILayoutAlgorithm layoutAlgorithm, params IQuickWidgetModifier<LayoutBox>[] modifiers)
	{
		switch(gui.Phase)
		{
			case QuickGuiPhase.Declaration:
				var box = gui.DeclareWidget(RegionType, modifiers);
				box.Children.LayoutAlgorithm = layoutAlgorithm;
				return gui.PushLayout(box.Children, box.DockedChildren);
			case QuickGuiPhase.Output:
				gui.TryRetrieveWidget(RegionType, out var retrievedBox, modifiers);
				// Pushed also when the box is not retrieved, so the pops stay balanced.
				return gui.PushLayout(retrievedBox?.Children!, retrievedBox?.DockedChildren!);
			default:
				throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
		}
	}

	/// <summary>
	/// A row with the label on the left; what is declared inside fills the rest of the row.
	/// </summary>
	public static IDisposable InlineLabelLayout(this IQuickGui gui, string label)
	{
		var popper = gui.LayoutRegion(LayoutAlgorithms.StretchTopToBottom, WidgetPadding(0, 0));
		gui.Label(label, Dock(DockMode.Left), Width(InlineLabelWidth), TextAlignLeft);
		return popper;
	}
}
