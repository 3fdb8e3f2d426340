/*
 * Integer two-axis input whose X and Y are each a NullInputIntAxis reading 0.
 */
namespace Ixmeno.Input.Null {
	public class NullInputInt2Axis : WrappingInputInt2Axis {
		public NullInputInt2Axis(InputManager im) : base(im, new NullInputIntAxis(im), new NullInputIntAxis(im)) {
		}
	}
}
