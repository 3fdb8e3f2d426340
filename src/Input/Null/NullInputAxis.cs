/*
 * Float axis that reads 0 for both its current and previous value, needing only an input manager.
 */
using System;

namespace Ixmeno.Input.Null {
	public class NullInputAxis : InputAxis {
		private readonly InputManager _im;
		public override float Value => 0;
		public override float PrevValue => 0;


		public NullInputAxis(InputManager im) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));

			_im = im;
		}

		protected override InputManager GetInputManager() {
			return _im;
		}
	}
}
