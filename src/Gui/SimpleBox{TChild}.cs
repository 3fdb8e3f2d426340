using System;
using Ixmeno.Geometry;
using Ixmeno.Serialization;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.AutoSizing;
using Ixmeno.Gui.Components.Children;
using Ixmeno.Gui.Components.Graphics;
using Ixmeno.Gui.Components.Hierarchy;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Gui.Components.Masking;

namespace Ixmeno.Gui
{
	/// @brief Widget which simply is drawn as a rectangle which optionally has children positioned
	/// inside it.
	[ReflectiveSerialization( Explicit = true )]
	public class SimpleBox<TChild> : StaticWidget
		where TChild : class, IChildWidget
	{
		/// @brief The Widget's children.
		[Serialize( Optional = true, ReadContentOnly = true )]
		public WidgetChildren<TChild> Children { get; }

		/// @brief Mask for the Widget's child Widgets.
		[Serialize( Optional = true, ReadContentOnly = true )]
		public NineSlicedMask ChildMask { get; }

		/// Constructor.
		public SimpleBox( SimpleBox<TChild> copySettingsFrom )
			: base( null )
		{
			// Instantiate the children.
			Children = new WidgetChildren<TChild>( NineSlice );
			// Laid out against the nine-slice, so children sit inside the frame's borders.
			this.Components.Add( Children );

			// Instantiate mask.
			ChildMask = new NineSlicedMask( NineSlice );
			// Off by default, so children are not clipped unless a copied setting or the caller
			// turns the mask on.
			ChildMask.SelfActive = false;
			// Applies the mask only to the children, not to the box's own graphics.
			AddMask( ChildMask, Children );

			// Build desired size provider.
			AutoSize.DesiredSizeProvider =
				new DesiredSizeMultiProvider( DesiredSizeMultiOperation.Add,
					new IDesiredSizeProvider[]
					{
						NineSlice,
						Children
					}
				);

			// Copy settings if necessary.
			if( copySettingsFrom != null )
				this.CopySettingsFrom( copySettingsFrom );
		}

		/// @brief Constructor.
		public SimpleBox( SimpleBox copySettingsFrom )
			: this( (SimpleBox<TChild>)null )
		{
			// Copy settings if necessary.
			if( copySettingsFrom != null )
				this.CopySettingsFrom( copySettingsFrom );
		}

		/// @brief Constructor.
		public SimpleBox()
			: this( SimpleBox.Default )
		{ }

		/// @brief Copies settings from another SimpleBox.
		public void CopySettingsFrom<T>( SimpleBox<T> other )
			where T : class, IChildWidget
		{
			// Validate arguments.
			if( other == null )
				throw new ArgumentNullException( "other" );

			// Copy settings.
			DoCopySettingsFrom<SimpleBox<T>>( base.CopySettingsFrom, other, delegate ()
			{
				// Copy the children.
				Children.CopySettingsFrom( other.Children );

				// Copy the mask.
				ChildMask.CopySettingsFrom( other.ChildMask );
			} );
		}

		/// @brief Adds a child to the Widget.
		public void AddChild( TChild child )
		{
			// The child goes into the Children component, so it is positioned and masked with the
			// other children.
			Children.Add( child );
		}
	}
}
