/*
 * Two-axis input built from two existing float axes, throwing on any null. The multi and null
 * two-axis classes build on it by passing in their own X and Y.
 */
using System;

namespace Ixmeno.Input {
	public class WrappingInput2Axis : Input2Axis {
		private readonly InputManager _im;
		public override InputAxis X { get; }
		public override InputAxis Y { get; }


		public WrappingInput2Axis(InputManager im, InputAxis x, InputAxis y) {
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
