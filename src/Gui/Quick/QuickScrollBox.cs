/*
 * Scroll box that hosts a quick-GUI widget manager built from a callback, and uses its own tooltip
 * label as the tooltip display. The label is registered as a drop target on the root only while
 * the box is activated.
 */
using Ixmeno.Gui.Quick.Components;

namespace Ixmeno.Gui.Quick;

public class QuickScrollBox : ScrollBox
{
	private static QuickScrollBox? p_default;
	/// <summary>
	/// Lazily built template with a null callback, copied from ScrollBox.Default plus padding. The
	/// single-argument constructor copies settings from it.
	/// </summary>
	public static new QuickScrollBox Default
	{
		get
		{
			if(p_default == null)
			{
				p_default = new QuickScrollBox(null!, null);
				p_default.CopySettingsFrom(ScrollBox.Default);
				p_default.Children.WidgetPadding = new(2, 2);
				p_default.Children.BorderPadding = new(2);
				p_default.ToolTipLabel.CopySettingsFrom(ToolTipLabel.Default);
			}
			return p_default;
		}
		set { p_default = value; }
	}
	
	public QuickWidgetManager QuickWidgetManager { get; }
	public ToolTipLabel ToolTipLabel { get; }

	public QuickScrollBox(QuickGuiCallback callback, QuickScrollBox? copySettingsFrom) : base(null)
	{
		QuickWidgetManager = new QuickWidgetManager(callback, this);
		Components.Add(QuickWidgetManager);
		ToolTipLabel = new ToolTipLabel(null);
		ToolTipDisplay = ToolTipLabel;
		
		// A null source keeps the base defaults. This is how Default itself is built without
		// recursing into Default.
		if(copySettingsFrom != null)
			CopySettingsFrom(copySettingsFrom);
		Activated += OnActivated;
		Deactivated += OnDeactivated;
	}
	
	public QuickScrollBox(QuickGuiCallback callback) : this(callback, Default)
	{}

	public void CopySettingsFrom(QuickScrollBox other)
	{
		if(other == null)
			throw new ArgumentNullException(nameof(other));
		// The manager and tooltip label are copied too, so a copy matches the source in those
		// settings.
		DoCopySettingsFrom(CopySettingsFrom<Widget>, other, () =>
		{
			QuickWidgetManager.CopySettingsFrom(other.QuickWidgetManager);
			ToolTipLabel.CopySettingsFrom(other.ToolTipLabel);
		});
	}

	private void OnActivated(object? sender, EventArgs e)
	{
		Root.AddDropTarget(ToolTipLabel);
	}
	private void OnDeactivated(object? sender, EventArgs e)
	{
		Root.RemoveDropTarget(ToolTipLabel);
	}
}
