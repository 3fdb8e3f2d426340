using System;
using Ixmeno.Geometry;
using Ixmeno.Serialization;
using Ixmeno.Graphics;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.ScrollBars;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Masking;
using Ixmeno.Gui.Components.Values;
using Ixmeno.Gui.Components.Toggles;

namespace Ixmeno.Gui
{
	// Scroll box.
	[ReflectiveSerialization( Explicit = true )]
	public class ScrollBox<TChild> : LayoutBox<TChild, Widget>
		where TChild : Widget
	{
		// Horizontal scroll bar.
		[Serialize( Optional = true, ReadContentOnly = true )]
		public ScrollBar HorizontalScrollBar { get; }

		// Vertical scroll bar.
		[Serialize( Optional = true, ReadContentOnly = true )]
		public ScrollBar VerticalScrollBar { get; }

		// Widget to render in the corner between the two scroll bars.
		[Serialize( Optional = true, ReadContentOnly = true )]
		public StaticWidget CornerWidget { get; }

		// Controller for the scroll bar responsiveness.
		[Serialize( Optional = true, ReadContentOnly = true )]
		public WidgetScrollBarController ScrollBarController { get; }

		// Controller for mouse scroll wheel scrolling.
		[Serialize( Optional = true, ReadContentOnly = true )]
		public WidgetScrollWheelController ScrollWheelController { get; }

		// Constructor.
		public ScrollBox( ScrollBox<TChild> copySettingsFrom )
			: base( (LayoutBox<TChild, Widget>)null )
		{
			// Instantiate and dock horizontal scroll bar.
			HorizontalScrollBar = new ScrollBar( null );
			// Both scroll bars feed the same handler, so the corner widget is re-evaluated
			// whenever either bar changes state.
			HorizontalScrollBar.Activated += OnScrollBarActivatedOrDeactivated;
			HorizontalScrollBar.Deactivated += OnScrollBarActivatedOrDeactivated;
			// Docked rather than added as a content child, so the bar stays put while the children
			// are offset by scrolling.
			DockedChildren.Add( HorizontalScrollBar );

			// Instantiate and dock vertical scroll bar.
			VerticalScrollBar = new ScrollBar( null );
			VerticalScrollBar.Activated += OnScrollBarActivatedOrDeactivated;
			VerticalScrollBar.Deactivated += OnScrollBarActivatedOrDeactivated;
			// Docked the same way as the horizontal bar, and likewise kept out of the scrolled
			// children.
			DockedChildren.Add( VerticalScrollBar );

			// Instantiate corner widget.
			CornerWidget = new StaticWidget( null );

			// Dock the corner widget into the horizontal scroll bar.
			HorizontalScrollBar.DockedChildren.Insert( 0, CornerWidget );

			// Instantiate scroll bar controller.
			ScrollBarController = new WidgetScrollBarController( HorizontalScrollBar, VerticalScrollBar,
				Children, ( (IWidgetParent)Children ).RectProvider );
			// The controller gets the children's rect provider so it can size the bars against the
			// content rect.
			Components.Add( ScrollBarController );

			// Ensure the children are moved by the scroll bars.
			Children.OffsetProvider = new TwoFloatProvider( new NegativeFloatProvider( HorizontalScrollBar ),
				new NegativeFloatProvider( VerticalScrollBar ) );

			// Instantiate scroll wheel controller.
			ScrollWheelController = new WidgetScrollWheelController( VerticalScrollBar );
			// The wheel controller runs only while the vertical bar is itself active; with no
			// vertical bar, wheel input is left alone.
			ComponentToggles[ScrollWheelController] =
				new SelfActiveStateToggle( VerticalScrollBar, true );
			// Put before the children, so they get the mouse before it, which always takes it.
			Components.Insert( Components.IndexOf( DockedChildren ), ScrollWheelController );

			// Copy settings if necessary.
			if( copySettingsFrom != null )
				this.CopySettingsFrom( copySettingsFrom );
		}

		// Constructor.
		public ScrollBox( ScrollBox copySettingsFrom )
			: this( (ScrollBox<TChild>)null )
		{
			// Copy settings if necessary.
			if( copySettingsFrom != null )
				this.CopySettingsFrom( copySettingsFrom );
		}

		// Constructor.
		public ScrollBox()
			: this( ScrollBox.Default )
		{
		}

		// Copies settings from another scroll box.
		public void CopySettingsFrom<T>( ScrollBox<T> other )
			where T : Widget
		{
			// Validate arguments.
			if( other == null )
				throw new ArgumentNullException( "other" );

			// Copy settings.
			DoCopySettingsFrom<ScrollBox<T>>( CopySettingsFrom<T, Widget>, other, delegate ()
			{
				// Copy scroll bars.
				HorizontalScrollBar.CopySettingsFrom( other.HorizontalScrollBar );
				// Settings are copied into the existing bars rather than replacing them, because
				// the event handlers and the offset provider built in the constructor hold these
				// instances.
				VerticalScrollBar.CopySettingsFrom( other.VerticalScrollBar );

				// Copy corner widget.
				CornerWidget.CopySettingsFrom( other.CornerWidget );

				// Copy scroll bar controller.
				ScrollBarController.CopySettingsFrom( other.ScrollBarController );

				// Copy scroll wheel controller.
				ScrollWheelController.CopySettingsFrom( other.ScrollWheelController );
			} );
		}

		// Called when the scroll bars become (de)activated.
		protected virtual void OnScrollBarActivatedOrDeactivated( object sender, EventArgs e )
		{
			// Set whether the corner widget is active.
			CornerWidget.SelfActive = HorizontalScrollBar.IsActive && VerticalScrollBar.IsActive;
		}
	}
}
