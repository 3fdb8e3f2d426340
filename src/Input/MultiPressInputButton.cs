/*
 * Turns a button into a multi-press button, such as a double click. Each press of the wrapped
 * input that comes within MaxPressInterval of the last press, and within MaxMouseLocationDelta of
 * its cursor position, raises a running count. The button reports down only while the wrapped
 * input is down and the count has reached PressesRequired.
 */
using System;
using Ixmeno.Events;
using Ixmeno.Geometry;
using Ixmeno.Timing;

namespace Ixmeno.Input {
	public class MultiPressInputButton : InputButton {
		private readonly InputManager _im;
		private readonly IInputButton _input;
		private readonly Clock _clock;
		private readonly IInput2Axis<int> _mouseLocation;

		private Time _lastPressTime;
		private IntVector2 _lastMouseLoc;
		private int _pressCount;

		public override bool IsDown => _input.IsDown && _pressCount >= PressesRequired;
		public override bool WasDown => _input.WasDown && _pressCount >= PressesRequired;
		public int PressesRequired { get; set; } = 2;
		public Time MaxPressInterval { get; set; } = (Time)0.50f;
		public float MaxMouseLocationDelta { get; set; } = 2;


		public MultiPressInputButton(InputManager im, IInputButton input, Clock clock, IInput2Axis<int> mouseLoc = null) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));
			if(input == null)
				throw new ArgumentNullException(nameof(input));
			if(clock == null)
				throw new ArgumentNullException(nameof(clock));

			_im = im;
			_input = input;
			_clock = clock;
			_mouseLocation = mouseLoc;

			WeakEventHandler.Subscribe<IInputButton, EventArgs>(_input, nameof(Pressed), OnInputPressed, false);
		}

		/// <summary>
		/// The count otherwise changes only on a press, never on release, so this lets callers end
		/// a streak.
		/// </summary>
		public void ResetPresses() {
			_pressCount = 0;
		}


		private void OnInputPressed(object sender, EventArgs e) {
			// With a 0.5 interval, presses at 1.0 and 1.3 give a count of 2, and a press at 2.0
			// restarts the count at 1. Without a location source the delta is float.MinValue, so
			// only time decides.
			if(_clock.Time <= _lastPressTime + MaxPressInterval && GetMouseLocationDelta() <= MaxMouseLocationDelta)
				_pressCount++;
			else
				_pressCount = 1;

			_lastPressTime = _clock.Time;
			if(_mouseLocation != null)
				_lastMouseLoc = new IntVector2(_mouseLocation.X.Value, _mouseLocation.Y.Value);
		}

		private float GetMouseLocationDelta() {
			if(_mouseLocation != null)
				return new Vector2(_mouseLocation.X.Value, _mouseLocation.Y.Value).DistanceTo((Vector2)_lastMouseLoc);
			else
				return float.MinValue;
		}

		protected override InputManager GetInputManager() {
			return _im;
		}
	}
}
