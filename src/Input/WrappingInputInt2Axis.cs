/*
 * Integer two-axis input built from two existing integer axes, throwing on any null. The multi and
 * null integer two-axis classes pass their own X and Y to it.
 */
using System;

namespace Ixmeno.Input {
	public class WrappingInputInt2Axis : InputInt2Axis {
		private readonly InputManager _im;
		public override InputIntAxis X { get; }
		public override InputIntAxis Y { get; }


		public WrappingInputInt2Axis(InputManager im, InputIntAxis x, InputIntAxis y) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));
			if(x == null)
				throw new ArgumentNullException(nameof(x));
			if(y == null)
				throw new ArgumentNullException(nameof(y));

			_im = im;
			X = x;
			Y = y;
		}

		protected sealed override InputManager GetInputManager() {
			return _im;
		}
	}
}
