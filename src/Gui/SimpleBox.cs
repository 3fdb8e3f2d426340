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
	public class SimpleBox : SimpleBox<Widget>
	{
		// Private: The default object.
		private static SimpleBox p_default = null;

		/// The default suggested settings for a SimpleBox.
		public static SimpleBox Default
		{
			get
			{
				// Instantiate the default object if necessary.
				if (p_default == null)
				{
					// Built with a null source to avoid recursing into Default, then given the
					// StaticWidget defaults.
					p_default = new SimpleBox(null);
					(p_default as StaticWidget).CopySettingsFrom(StaticWidget.Default);
				}

				// Return the default object.
				return p_default;
			}
			// Replacing the default affects only boxes built afterwards.
			set { p_default = value; }
		}

		/// @brief Constructor.
		public SimpleBox(SimpleBox copySettingsFrom)
			: base(copySettingsFrom)
		{ }

		/// @brief Constructor.
		public SimpleBox()
			: base(Default)
		{ }
	}
}
