using Ixmeno.Application;
using Ixmeno.Audio;
using Ixmeno.Developer;
using Ixmeno.Graphics;
using Ixmeno.Input;
using Ixmeno.Platforms;
using Ixmeno.Random;
using Ixmeno.Scripting;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Ixmeno.Timing;
using Ixmeno.Windows;

namespace Ixmeno
{
	/// <summary>
	/// A static utility class used to hold singleton-scoped resources.
	/// </summary>
	public static class App
	{
		#region Systems

		/// <summary>
		/// The instance of the binary serializer being used.
		/// </summary>
		public static BinarySerializer BinarySerializer { get; private set; }

		/// <summary>
		/// The instance of the object-text serializer being used.
		/// </summary>
		public static ObjectTextSerializer ObjectTextSerializer { get; private set; }

		/// <summary>
		/// The instance of the object-bits serializer being used.
		/// </summary>
		public static ObjectBitsSerializer ObjectBitsSerializer { get; private set; }

		/// <summary>
		/// The instance of the platform manager.
		/// </summary>
		public static Platform Platform { get; private set; }

		/// <summary>
		/// The instance of the window being used.
		/// </summary>
		public static Window Window { get; private set; }

		/// <summary>
		/// The instance of the graphics manager.
		/// </summary>
		public static GraphicsManager Graphics { get; private set; }

		/// <summary>
		/// The instance of the audio manager.
		/// </summary>
		public static AudioManager Audio { get; private set; }

		/// <summary>
		/// The instance of the input manager.
		/// </summary>
		public static InputManager Input { get; private set; }

		/// <summary>
		/// The instance of the mouse.
		/// </summary>
		public static Mouse Mouse => Input.Mouse;

		/// <summary>
		/// The instance of the keyboard.
		/// </summary>
		public static Keyboard Keyboard => Input.Keyboard;

		/// <summary>
		/// The instance of the main clock being used.
		/// </summary>
		public static RealTimeClock Clock { get; private set; }

		/// <summary>
		/// The instance of the director running the game.
		/// </summary>
		public static Director Director { get; private set; }

		/// <summary>
		/// The instance of the random number generator object.
		/// </summary>
		public static Rand Rand { get; private set; }

		/// <summary>
		/// The instance of the preference class containing all startup settings.
		/// </summary>
		public static AppPreferences Preferences { get; private set; }

		/// <summary>
		/// The instance of the script manager.
		/// </summary>
		public static ScriptManager Scripts { get; private set; }

		/// <summary>
		/// The instance of the developer tools.
		/// </summary>
		public static DeveloperTools Dev { get; private set; }

		#endregion
		#region Setters

		/// <summary>
		/// Write-only mirror of the App properties, so startup code can assign subsystems while
		/// readers see only getters; nothing here checks order or null, and Mouse and Keyboard read
		/// Input, so Input must be set before either is used.
		/// </summary>
		public static class Setters
		{
			#region Systems

			/// <summary>
			/// The instance of the binary serializer being used.
			/// </summary>
			public static BinarySerializer BinarySerializer { set => App.BinarySerializer = value; }

			/// <summary>
			/// The instance of the object-text serializer being used.
			/// </summary>
			public static ObjectTextSerializer ObjectTextSerializer { set => App.ObjectTextSerializer = value; }

			/// <summary>
			/// The instance of the object-bits serializer being used.
			/// </summary>
			public static ObjectBitsSerializer ObjectBitsSerializer { set => App.ObjectBitsSerializer = value; }

			/// <summary>
			/// The instance of the platform manager.
			/// </summary>
			public static Platform Platform { set => App.Platform = value; }

			/// <summary>
			/// The instance of the window being used.
			/// </summary>
			public static Window Window { set => App.Window = value; }

			/// <summary>
			/// The instance of the graphics manager.
			/// </summary>
			public static GraphicsManager Graphics { set => App.Graphics = value; }

			/// <summary>
			/// The instance of the audio manager.
			/// </summary>
			public static AudioManager Audio { set => App.Audio = value; }

			/// <summary>
			/// The instance of the input manager.
			/// </summary>
			public static InputManager Input { set => App.Input = value; }

			/// <summary>
			/// The instance of the main clock being used.
			/// </summary>
			public static RealTimeClock Clock { set => App.Clock = value; }

			/// <summary>
			/// The instance of the director running the game.
			/// </summary>
			public static Director Director { set => App.Director = value; }

			/// <summary>
			/// The instance of the random number generator object.
			/// </summary>
			public static Rand Rand { set => App.Rand = value; }

			/// <summary>
			/// The instance of the preference class containing all startup settings.
			/// </summary>
			public static AppPreferences Preferences { set => App.Preferences = value; }

			/// <summary>
			/// The instance of the script manager.
			/// </summary>
			public static ScriptManager Scripts { set => App.Scripts = value; }

			/// <summary>
			/// The instance of the developer tools.
			/// </summary>
			public static DeveloperTools Dev { set => App.Dev = value; }

			#endregion
		}

		#endregion
	}
}
