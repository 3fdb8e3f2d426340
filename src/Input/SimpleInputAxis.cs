/*
 * Float axis holding a current and a previous value that callers set through Update.
 */
using System;

namespace Ixmeno.Input {
	public class SimpleInputAxis : InputAxis {
		private readonly InputManager _im;
		private float _value, _prevValue;

		public override float Value => _value;
		public override float PrevValue => _prevValue;


		public SimpleInputAxis(InputManager im, float value = 0, float prevValue = 0) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));

			_im = im;
			_value = value;
			_prevValue = prevValue;
		}


		/// <summary>
		/// Shifts the old value back: starting from 3, Update(5) gives Value 5 and PrevValue 3. The
		/// two-argument overload sets both values without shifting.
		/// </summary>
		public void Update(float value) {
			_prevValue = _value;
			_value = value;
		}
		public void Update(float value, float prevValue) {
			_value = value;
			_prevValue = prevValue;
		}

		protected sealed override InputManager GetInputManager() {
			return _im;
		}
	}
}
