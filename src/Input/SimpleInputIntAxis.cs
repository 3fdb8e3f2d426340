/*
 * Integer axis holding a current and a previous value that callers set through Update.
 */
using System;

namespace Ixmeno.Input {
	public class SimpleInputIntAxis : InputIntAxis {
		private readonly InputManager _im;
		private int _value, _prevValue;

		public override int Value => _value;
		public override int PrevValue => _prevValue;


		public SimpleInputIntAxis(InputManager im, int value = 0, int prevValue = 0) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));

			_im = im;
			_value = value;
			_prevValue = prevValue;
		}

		/// <summary>
		/// Starting from 3, Update(5) yields Value 5 and PrevValue 3. The overload below sets both
		/// values without shifting.
		/// </summary>
		public void Update(int value) {
			_prevValue = _value;
			_value = value;
		}
		public void Update(int value, int prevValue) {
			_value = value;
			_prevValue = prevValue;
		}

		protected sealed override InputManager GetInputManager() {
			return _im;
		}
	}
}
