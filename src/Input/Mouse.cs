using System.Collections.Generic;
using Ixmeno.Geometry;

namespace Ixmeno.Input {
	/// <summary>
	/// Mouse input.
	/// </summary>
	public abstract class Mouse {
		protected readonly InputManager _im;


		/// <summary>
		/// Moves the cursor to the given location; implementations with no real cursor may ignore
		/// it.
		/// </summary>
		public abstract void SetLocation(IntVector2 loc);

		/// <summary>
		/// Traps the mouse within the main window.
		/// </summary>
		public abstract void Trap();

		/// <summary>
		/// Traps the mouse within the main window to specified area.
		/// </summary>
		public abstract void Trap(IntRect area);

		/// <summary>
		/// Stops trapping the mouse.
		/// </summary>
		public abstract void Untrap();

		/// <summary>
		/// The state of the left mouse button.
		/// </summary>
		public InputButton LeftButton => _im[InputButtonID.MouseLeft];

		/// <summary>
		/// The state of the right mouse button.
		/// </summary>
		public InputButton RightButton => _im[InputButtonID.MouseRight];

		/// <summary>
		/// The state of the middle mouse button.
		/// </summary>
		public InputButton MiddleButton => _im[InputButtonID.MouseMiddle];

		/// <summary>
		/// The state of the specified mouse button.
		/// </summary>
		/// <param name="mb">Mouse button</param>
		public InputButton this[MouseButton mb] => _im[mb.ToInputButtonID()];

		/// <summary>
		/// All mouse buttons and its associated inputs
		/// </summary>
		public IEnumerable<KeyValuePair<MouseButton, InputButton>> AllMouseButtons
		{
			// Enumerates on every access, so each pass re-reads the enum values and looks up fresh
			// button states from the input manager.
			get
			{
				// Every MouseButton value must map through ToInputButtonID, or this loop fails
				// partway through the enumeration.
				foreach (MouseButton mb in System.Enum.GetValues(typeof(MouseButton)))
					yield return new KeyValuePair<MouseButton, InputButton>(mb, this[mb]);
			}
		}

		/// <summary>
		/// The cursor's location.
		/// </summary>
		public InputInt2Axis Location => _im[InputInt2AxisID.CursorLocation];

		/// <summary>
		/// The velocity that the user is moving the cursor.
		/// </summary>
		public Input2Axis Velocity => _im[Input2AxisID.MouseVelocity];

		/// <summary>
		/// The velocity that the user is turning the wheel.
		/// </summary>
		public InputAxis WheelVelocity => _im[InputAxisID.MouseWheelVelocity];


		/// <summary>
		/// The manager is kept so that every button and axis getter above resolves through it on
		/// each access.
		/// </summary>
		protected Mouse(InputManager im) {
			_im = im;
		}
	}
}
