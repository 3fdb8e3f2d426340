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
	/// @brief Box containing multiple Widgets, the child displayed in it dependent on the current
	/// tab selected, which are controlled via a ListBox.
	[ReflectiveSerialization( Explicit = true )]
	public class TabBox<TPage> : LayoutBox<TPage, Widget>
		where TPage : Widget
	{
		/// Widget containing the tabs added via AddTab().
		[Serialize( Optional = true, ReadContentOnly = true )]
		public ListBox TabsListBox { get; }

		/// Constructor.
		public TabBox( TabBox<TPage> copySettingsFrom )
		{
			// Instantiate the tabs list box.
			TabsListBox = new ListBox( null );
			// Docked, so the tab strip stays outside the page layout area.
			DockedChildren.Add( TabsListBox );

			// Copy settings if necessary.
			if( copySettingsFrom != null )
				this.CopySettingsFrom( copySettingsFrom );
		}

		/// Constructor.
		public TabBox( TabBox copySettingsFrom )
			: this( (TabBox<TPage>)null )
		{
			// Copy settings if necessary.
			if( copySettingsFrom != null )
				CopySettingsFrom( copySettingsFrom );
		}

		/// Constructor.
		public TabBox()
			: this( TabBox.Default )
		{
		}

		/// Copies settings from another tab box.
		public void CopySettingsFrom( TabBox other )
		{
			// Validate arguments.
			if( other == null )
				throw new ArgumentNullException( "other" );

			// Copy settings.
			DoCopySettingsFrom<TabBox>( CopySettingsFrom<ScrollBox, Widget>,  other, delegate ()
			{
				// Copy the tabs list box.
				TabsListBox.CopySettingsFrom( other.TabsListBox );
			} );
		}

		/// Adds a tab to the end of the tab list.
		public void AddTab( string tabText, TPage pageBox, ListItem tabButtonSettings = null )
		{
			ListItem tabButton;
			AddTab( tabText, pageBox, out tabButton, tabButtonSettings );
		}

		/// Adds a tab to the end of the tab list.
		public void AddTab( ITextProvider tabText, TPage pageBox,
			ListItem tabButtonSettings = null )
		{
			ListItem tabButton;
			AddTab( tabText, pageBox, out tabButton, tabButtonSettings );
		}

		/// Adds a tab to the end of the tab list.
		public void AddTab( string tabText, TPage pageBox, out ListItem tabButton,
			ListItem tabButtonSettings = null )
		{
			// Instantiate the tab button.
			tabButton = new ListItem( tabButtonSettings ?? TabBox.DefaultTabButton );
			tabButton.Text = tabText;
			TabsListBox.AddChild( tabButton );

			// Select if first button.
			if( TabsListBox.SelectedWidget == null )
				TabsListBox.SelectedWidget = tabButton;

			// Add the page box, shown while the tab button is selected.
			AddChild( pageBox );
			// The page's component state follows the button's selection, so only the selected
			// tab's page is shown.
			tabButton.ComponentToggles[pageBox] =
				new SelectionStateToggle( tabButton.SelectionController, true );
		}

		/// Adds a tab to the end of the tab list.
		public void AddTab( ITextProvider tabText, TPage pageBox, out ListItem tabButton,
			ListItem tabButtonSettings = null )
		{
			// Instantiate the tab button.
			tabButton = new ListItem( tabButtonSettings ?? TabBox.DefaultTabButton );
			tabButton.TextProvider = tabText;
			TabsListBox.AddChild( tabButton );

			// Select if first button.
			if( TabsListBox.SelectedWidget == null )
				TabsListBox.SelectedWidget = tabButton;

			// Add the page box, shown while the tab button is selected.
			AddChild( pageBox );
			// Selection of this button drives whether the page is shown; replacing the toggle
			// entry would break that link.
			tabButton.ComponentToggles[pageBox] =
				new SelectionStateToggle( tabButton.SelectionController, true );
		}

		/// Adds a tab to the end of the tab list using a pre-existing tab button.
		public void AddTab( ListItem tabButton, TPage pageBox )
		{
			// Add the tab button.
			TabsListBox.AddChild( tabButton );

			// Select if first button.
			if( TabsListBox.SelectedWidget == null )
				TabsListBox.SelectedWidget = tabButton;

			// Add the page box, shown while the tab button is selected.
			AddChild( pageBox );
			tabButton.ComponentToggles[pageBox] =
				new SelectionStateToggle( tabButton.SelectionController, true );
		}
	}
}
