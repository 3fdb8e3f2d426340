/*
 * Two-axis input whose X and Y are each a NullInputAxis reading 0.
 */
namespace Ixmeno.Input.Null {
	public class NullInput2Axis : WrappingInput2Axis {
		public NullInput2Axis(InputManager im) : base(im, new NullInputAxis(im), new NullInputAxis(im)) {
		}
	}
}
