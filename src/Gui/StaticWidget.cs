using System;
using Ixmeno.Serialization;
using Ixmeno.Graphics;
using Ixmeno.Geometry;
using Ixmeno.Gui.Components.Graphics;

namespace Ixmeno.Gui
{
	// Standard settings for a static window.
	[ReflectiveSerialization( Explicit = true )]
	public class StaticWidget : Widget
	{
		// Private: The default object.
		private static StaticWidget p_default = null;

		// Standard settings for a static window.
		public static StaticWidget Default
		{
			get
			{
				// Instantiate the default object if necessary.
				if( p_default == null )
				{
					// Built with a null source so this getter does not recurse into itself.
					StaticWidget def = new StaticWidget( null );
					( def as Widget ).CopySettingsFrom( Widget.Default );

					// Set defaults.
					def.NineSlice.CopyBordersFrom(
						new Sprite( null, new Graphics.Color( 0.6f, 0.6f, 0.6f, 0.8f ), Vector2.Zero, Rect.Zero ) );
					// The center is a little darker than the borders: 0.4 grey against 0.6, with
					// both at 0.8 alpha.
					def.NineSlice.CenterSprite.CopyFrom( new Sprite( null,
						new Graphics.Color( 0.4f, 0.4f, 0.4f, 0.8f ), Vector2.Zero, Rect.Zero ) );
					// A 1-unit frame on every side and no bleed gives a plain thin outline.
					def.NineSlice.Borders = new Borders( 1, 1, 1, 1 );
					def.NineSlice.Bleed = new Borders( 0, 0, 0, 0 );
					def.NineSlice.Flags = NineSliceFlags.All;
					// Blocks input from reaching widgets behind it, even where the box is
					// transparent.
					def.InputBlockMode = InputBlockMode.Always;

					// Stored only after it is fully configured, so a re-entrant read never sees
					// half-set defaults.
					p_default = def;
				}

				// Return the default object.
				return p_default;
			}
			set { p_default = value; }
		}

		// Graphics.
		[Serialize( Optional = true, ReadContentOnly = true )]
		public WidgetNineSlice NineSlice { get; }

		// Constructor.
		public StaticWidget( StaticWidget copySettingsFrom )
			: base( null )
		{
			// Instantiate graphics.
			NineSlice = new WidgetNineSlice( this );
			// Added before any copy, so CopySettingsFrom finds the nine-slice already present.
			this.Components.Add( NineSlice );

			// Copy settings if necessary.
			if( copySettingsFrom != null )
				CopySettingsFrom( copySettingsFrom );
		}

		// Constructor.
		public StaticWidget()
			: this( Default )
		{
		}

		// Copies settings from another static widget.
		public void CopySettingsFrom( StaticWidget other )
		{
			// Validate arguments.
			if( other == null )
				throw new ArgumentNullException( "other" );

			// Copy settings.
			DoCopySettingsFrom<StaticWidget>( base.CopySettingsFrom, other, delegate ()
			{
				// Graphics.
				NineSlice.CopySettingsFrom( other.NineSlice );
			} );
		}
	
	}
}
