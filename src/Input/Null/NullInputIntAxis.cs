/*
 * Integer axis reading 0 for both its current and previous value, holding only its input manager.
 */
using System;

namespace Ixmeno.Input.Null {
	public class NullInputIntAxis : InputIntAxis {
		private readonly InputManager _im;
		public override int Value => 0;
		public override int PrevValue => 0;


		public NullInputIntAxis(InputManager im) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));

			_im = im;
		}

		protected override InputManager GetInputManager() {
			return _im;
		}
	}
}
