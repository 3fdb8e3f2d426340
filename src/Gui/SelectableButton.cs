using System;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;
using Ixmeno.Serialization;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Values;
using Ixmeno.Gui.Components.Text;
using Ixmeno.Gui.Components.Audio;
using Ixmeno.Gui.Components.Selection;

namespace Ixmeno.Gui
{
	/// Button which can be selected and deselected.
	[ReflectiveSerialization(Explicit = true)]
	public class SelectableButton : Button, ISelectableWidget
	{
		// Private: The default object.
		private static SelectableButton p_default = null;

		/// The default suggested settings for a selectable button.
		public static SelectableButton Default
		{
			get
			{
				// Instantiate the default object if necessary.
				if( p_default == null )
				{
					// Built with a null source so it does not recurse into Default; the base
					// button defaults are then copied in explicitly.
					p_default = new SelectableButton( null );
					(p_default as Button).CopySettingsFrom( Button.Default );
				}

				// Return the default object.
				return p_default;
			}
			set
			{
				// Assigning replaces the settings that later parameterless constructors copy, but
				// widgets built earlier keep what they already copied.
				p_default = value;
			}
		}

				/// Signaled after this Widget has become selected.
		public event EventHandler<EventArgs> Selected
		{
			// Handlers are stored on the selection controller, so they remain attached even if
			// this button is copied from another.
			add { SelectionController.Selected += value; }
			remove { SelectionController.Selected -= value; }
		}

		/// Signaled after this Widget has become deselected.
		public event EventHandler<EventArgs> Deselected
		{
			add { SelectionController.Deselected += value; }
			remove { SelectionController.Deselected -= value; }
		}

		/// Signaled after this Widget's selection state has changed.
		public event EventHandler<EventArgs> SelectionChanged
		{
			add { SelectionController.SelectionChanged += value; }
			remove { SelectionController.SelectionChanged -= value; }
		}


		/// Whether or not this Widget is selected.
		[Serialize(Optional = true)]
		public bool IsSelected
		{
			// Reads straight from the controller, so a selection change made through a selection
			// manager shows up here without any extra sync.
			get { return SelectionController.IsSelected; }
			set
			{
				if (value)
				{
					// The controller may refuse, for example under a selection manager's rules; a
					// refusal throws instead of leaving the state silently unchanged.
					if (!SelectionController.AttemptToSelect())
						throw new InvalidOperationException(
							"Failed to select the Widget.");
				}
				else if (!SelectionController.AttemptToDeselect())
				{
					throw new InvalidOperationException(
						"Failed to deselect the Widget.");
				}
			}
		}

		/// Controller for the Widget's selection state.
		[Serialize(Optional = true, ReadContentOnly = true)]
		public WidgetTriggeredSelectionController SelectionController { get; }


		/// Audio for the selection state.
		[Serialize(Optional = true, ReadContentOnly = true)]
		public WidgetSelectionStateAudio SelectionStateAudio { get; }

		/// Constructor.
		public SelectableButton( SelectableButton copySettingsFrom )
			: base( null )
		{
			// Instantiate the selection controller.
			SelectionController = new WidgetTriggeredSelectionController( ClickController );
			// Built on the click controller, so clicking the button toggles selection.
			Components.Add( SelectionController );

			// Instantiate the selection audio.
			SelectionStateAudio = new WidgetSelectionStateAudio( SelectionController );
			// Listens to the controller created just above, so it must be constructed after it.
			Components.Add( SelectionStateAudio );

			// Copy settings if necessary.
			if( copySettingsFrom != null )
				CopySettingsFrom( copySettingsFrom );
		}

		/// Constructor.
		public SelectableButton()
			: this( Default )
		{
		}

		/// Copies settings from another selectable button.
		public void CopySettingsFrom( SelectableButton other )
		{
			// Validate arguments.
			if( other == null )
				throw new ArgumentNullException( "other" );

			// Copy settings.
			DoCopySettingsFrom<SelectableButton>( base.CopySettingsFrom, other, delegate ()
			{
				// Copy the selection controller.
				SelectionController.CopySettingsFrom( other.SelectionController );

				// Copy the selection audio.
				SelectionStateAudio.CopySettingsFrom( other.SelectionStateAudio );
			} );
		}
			/// <summary>
			/// Write-only through the interface; a selection manager hands itself to the controller
			/// here.
			/// </summary>
			ISelectionManager ISelectableWidget.SelectionManager
		{
			set { SelectionController.SelectionManager = value; }
		}
	
	}
}
