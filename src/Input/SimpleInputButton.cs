/*
 * Button whose current and previous down states are set directly by callers through Update.
 */
using System;

namespace Ixmeno.Input {
	public class SimpleInputButton : InputButton {
		private readonly InputManager _im;
		private bool _isDown, _wasDown;

		public override bool IsDown => _isDown;
		public override bool WasDown => _wasDown;


		public SimpleInputButton(InputManager im, bool isDown = false, bool wasDown = false) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));

			_im = im;
			_isDown = isDown;
			_wasDown = wasDown;
		}


		/// <summary>
		/// Moves the current state into the previous one, so Update(true) after an up state gives
		/// IsDown true and WasDown false.
		/// </summary>
		public void Update(bool isDown) {
			_wasDown = _isDown;
			_isDown = isDown;
		}
		public void Update(bool isDown, bool wasDown) {
			_isDown = isDown;
			_wasDown = wasDown;
		}

		protected sealed override InputManager GetInputManager() {
			return _im;
		}
	}
}
