/*
 * Float two-axis input whose values are set directly by its owner. Each component is stored in its
 * own SimpleInputAxis, and updates are forwarded to both.
 */
using System;
using Ixmeno.Geometry;

namespace Ixmeno.Input {
	public class SimpleInput2Axis : Input2Axis {
		private readonly InputManager _im;
		private readonly SimpleInputAxis _x, _y;

		public override InputAxis X => _x;
		public override InputAxis Y => _y;


		public SimpleInput2Axis(InputManager im, Vector2 value = default, Vector2 prevValue = default) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));

			_im = im;
			_x = new SimpleInputAxis(im, value.X, prevValue.X);
			_y = new SimpleInputAxis(im, value.Y, prevValue.Y);
		}


		/// <summary>
		/// Shifts each component's current value into its previous value before storing the new
		/// one.
		/// </summary>
		public void Update(Vector2 value) {
			_x.Update(value.X);
			_y.Update(value.Y);
		}
		public void Update(Vector2 value, Vector2 prevValue) {
			_x.Update(value.X, prevValue.X);
			_y.Update(value.Y, prevValue.Y);
		}

		protected sealed override InputManager GetInputManager() {
			return _im;
		}
	}
}
