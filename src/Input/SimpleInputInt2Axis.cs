/*
 * Integer two-axis input whose values are set by its owner. Each component is stored in a
 * SimpleInputIntAxis, and updates are forwarded to both.
 */
using System;
using Ixmeno.Geometry;

namespace Ixmeno.Input {
	public class SimpleInputInt2Axis : InputInt2Axis {
		private readonly InputManager _im;
		private readonly SimpleInputIntAxis _x, _y;

		public override InputIntAxis X => _x;
		public override InputIntAxis Y => _y;


		public SimpleInputInt2Axis(InputManager im, IntVector2 value = default, IntVector2 prevValue = default) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));

			_im = im;
			_x = new SimpleInputIntAxis(im, value.X, prevValue.X);
			_y = new SimpleInputIntAxis(im, value.Y, prevValue.Y);
		}


		/// <summary>
		/// Each component shifts separately: starting from (1, 2), updating to (4, 6) gives current
		/// (4, 6) and previous (1, 2).
		/// </summary>
		public void Update(IntVector2 value) {
			_x.Update(value.X);
			_y.Update(value.Y);
		}
		/// <summary>
		/// Sets current and previous directly, with no shift.
		/// </summary>
		public void Update(IntVector2 value, IntVector2 prevValue) {
			_x.Update(value.X, prevValue.X);
			_y.Update(value.Y, prevValue.Y);
		}

		protected sealed override InputManager GetInputManager() {
			return _im;
		}
	}
}
