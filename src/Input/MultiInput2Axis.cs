/*
 * Combines several two-axis inputs component by component. The X axes of all inputs are folded
 * into one MultiInputAxis and the Y axes into another, and the pair is wrapped as a single
 * two-axis input.
 */
namespace Ixmeno.Input {
	public class MultiInput2Axis : WrappingInput2Axis {
		public MultiInput2Axis(InputManager im, AxisCombineMode mode, params IInput2Axis<float>[] inputs)
		: base(im,
			CreateXInputAxis(im, mode, inputs),
			CreateYInputAxis(im, mode, inputs)) {
		}

		/// <summary>
		/// Modes apply per component, so Add of (1, 0) and (0, 1) gives (1, 1).
		/// </summary>
		private static InputAxis CreateXInputAxis(InputManager im, AxisCombineMode mode, IInput2Axis<float>[] inputs) {
			IInputAxis<float>[] xInputs = new IInputAxis<float>[inputs.Length];
			for(int i = 0; i < inputs.Length; i++)
				xInputs[i] = inputs[i].X;

			return new MultiInputAxis(im, mode, xInputs);
		}
		private static InputAxis CreateYInputAxis(InputManager im, AxisCombineMode mode, IInput2Axis<float>[] inputs) {
			IInputAxis<float>[] yInputs = new IInputAxis<float>[inputs.Length];
			for(int i = 0; i < inputs.Length; i++)
				yInputs[i] = inputs[i].Y;

			return new MultiInputAxis(im, mode, yInputs);
		}
	}
}
