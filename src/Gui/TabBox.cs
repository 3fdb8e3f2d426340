using System;
using Ixmeno.Geometry;
using Ixmeno.Graphics.Text;
using Ixmeno.Serialization;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Gui.Components.Values;
using Ixmeno.Gui.Components.Toggles;

namespace Ixmeno.Gui
{
	/// Box containing multiple ScrollBoxes, the child displayed in it dependent on the current tab
	/// selected, which are controlled via a ListBox.
	[ReflectiveSerialization(Explicit = true)]
	public class TabBox : TabBox<ScrollBox>
	{
		// Private: The default object.
		private static TabBox p_default = null;

		// Private: The default tab button.
		private static ListItem p_defaultTabButton = null;

		// Private: The default page box.
		private static ScrollBox p_defaultPageBox;

		/// The default suggested settings for a tab box.
		public static TabBox Default
		{
			get
			{
				// Instantiate the default object if necessary.
				if (p_default == null)
				{
					// A null source keeps construction off the Default getter that is running now.
					TabBox tabBox = new TabBox(null);
					tabBox.CopySettingsFrom(LayoutBox.Default);
					tabBox.Children.BorderPadding = new Borders(2);
					// The tab strip docks to the top and grows in height to fit its buttons; pages
					// fill the rest.
					tabBox.TabsListBox.DockMode = DockMode.Top;
					tabBox.TabsListBox.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
					tabBox.TabsListBox.NineSlice.Flags = NineSliceFlags.None;
					// Tabs flow left to right and wrap to a new row when they run out of width,
					// which works together with auto height.
					tabBox.TabsListBox.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
					tabBox.TabsListBox.Children.WidgetPadding = new Vector2(2, 2);
					tabBox.TabsListBox.Children.BorderPadding = new Borders(2);
					tabBox.TabsListBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
					tabBox.TabsListBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
					// The scroll bars are both set to never show and deactivated, so the strip
					// never reserves space for them.
					tabBox.TabsListBox.HorizontalScrollBar.SelfActive = false;
					tabBox.TabsListBox.VerticalScrollBar.SelfActive = false;
					// One tab is selected at a time, so one page is shown.
					tabBox.TabsListBox.SelectionManager.MaxSelectedMode = Gui.Components.Selection.MaxSelectedMode.DeselectPrevious;
					p_default = tabBox;
				}

				// Return the default object.
				return p_default;
			}
			set { p_default = value; }
		}

		/// The default button to add to the tab box.
		public static ListItem DefaultTabButton
		{
			get
			{
				// Instantiate the default object if necessary.
				if (p_defaultTabButton == null)
				{
					// Uses the ListItem default settings, then adjusts them for tab styling.
					p_defaultTabButton = new ListItem();
					p_defaultTabButton.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
					p_defaultTabButton.AutoSize.WidthPadding = 10;
					// The normal state has no bottom border, so an unselected tab joins the page
					// area below it.
					p_defaultTabButton.StateNormalNineSlice.Flags = NineSliceFlags.All & ~NineSliceFlags.Bottom;
					p_defaultTabButton.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
					p_defaultTabButton.StatePressedNineSlice.Flags = NineSliceFlags.All;
					p_defaultTabButton.StateDisabledNineSlice.Flags = NineSliceFlags.All;
					p_defaultTabButton.SelectedNineSlice.CopySettingsFrom(p_defaultTabButton.StatePressedNineSlice);
					// Selected tabs take the pressed look but leave out the bottom edge, so they
					// read as open onto the page.
					p_defaultTabButton.SelectedNineSlice.Flags = NineSliceFlags.Left | NineSliceFlags.Top | NineSliceFlags.Right;
					p_defaultTabButton.StateNormalTextRenderer.HAlignment = HAlignment.Center;
					p_defaultTabButton.StateHighlightedTextRenderer.HAlignment = HAlignment.Center;
					p_defaultTabButton.StatePressedTextRenderer.HAlignment = HAlignment.Center;
					p_defaultTabButton.StateDisabledTextRenderer.HAlignment = HAlignment.Center;
				}

				// Return the default object.
				return p_defaultTabButton;
			}
			set { p_defaultTabButton = value; }
		}

		/// The default page box to add to the tab box.
		public static ScrollBox DefaultPageBox
		{
			get
			{
				// Instantiate the default object if necessary.
				if (p_defaultPageBox == null)
				{
					// Built through the parameterless constructor, so it inherits
					// ScrollBox.Default before being adjusted here.
					p_defaultPageBox = new ScrollBox();
					// Fills the whole parent area, given as percentages, so each page covers the
					// tab box's content area.
					p_defaultPageBox.PercentileRect = new Rect(0, 0, 100, 100);
					p_defaultPageBox.NineSlice.Flags = NineSliceFlags.None;
					p_defaultPageBox.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
					p_defaultPageBox.ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
					p_defaultPageBox.HorizontalScrollBar.SelfActive = false;
					p_defaultPageBox.VerticalScrollBar.SelfActive = false;
				}

				// Return the default object.
				return p_defaultPageBox;
			}
			// Setting this affects only pages created afterwards; pages that already exist keep
			// their copied settings.
			set { p_defaultPageBox = value; }
		}

		/// Constructor.
		public TabBox(TabBox copySettingsFrom)
			: base(copySettingsFrom)
		{ }

		/// Constructor.
		public TabBox()
			: base(Default)
		{ }

		/// Adds a tab to the end of the tab list.
		public ScrollBox AddTab(string tabText, ListItem tabButtonSettings = null,
			ScrollBox pageBoxSettings = null)
		{
			ListItem tabButton;
			return AddTab(tabText, out tabButton, tabButtonSettings, pageBoxSettings);
		}

		/// Adds a tab to the end of the tab list.
		public ScrollBox AddTab(ITextProvider tabText, ListItem tabButtonSettings = null,
			ScrollBox pageBoxSettings = null)
		{
			ListItem tabButton;
			return AddTab(tabText, out tabButton, tabButtonSettings, pageBoxSettings);
		}

		/// Adds a tab to the end of the tab list.
		public ScrollBox AddTab(string tabText, out ListItem tabButton,
			ListItem tabButtonSettings = null, ScrollBox pageBoxSettings = null)
		{
			// Instantiate the page box.
			ScrollBox pageBox = new ScrollBox(pageBoxSettings ?? DefaultPageBox);

			// Add a tab to the box.
			AddTab(tabText, pageBox, out tabButton, tabButtonSettings);

			// Return the page box.
			return pageBox;
		}

		/// Adds a tab to the end of the tab list.
		public ScrollBox AddTab(ITextProvider tabText, out ListItem tabButton,
			ListItem tabButtonSettings = null, ScrollBox pageBoxSettings = null)
		{
			// Instantiate the page box.
			ScrollBox pageBox = new ScrollBox(pageBoxSettings ?? DefaultPageBox);

			// Add a tab to the box.
			AddTab(tabText, pageBox, out tabButton, tabButtonSettings);

			// Return the page box.
			return pageBox;
		}
	}
}
