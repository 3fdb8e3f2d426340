/*
 * Button that is never down, now or in the previous state; it holds only its input manager.
 */
using System;

namespace Ixmeno.Input.Null {
	public class NullInputButton : InputButton {
		private readonly InputManager _im;
		public override bool IsDown => false;
		public override bool WasDown => false;


		public NullInputButton(InputManager im) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));

			_im = im;
		}

		protected override InputManager GetInputManager() {
			return _im;
		}
	}
}
