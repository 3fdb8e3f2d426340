/*
 * Combines several integer two-axis inputs per component. All X axes are folded into one
 * MultiInputIntAxis and all Y axes into another, and the pair is wrapped as one integer two-axis
 * input.
 */
namespace Ixmeno.Input {
	public class MultiInputInt2Axis : WrappingInputInt2Axis {
		public MultiInputInt2Axis(InputManager im, AxisCombineMode mode, params IInput2Axis<int>[] inputs)
		: base(im,
			CreateXInputAxis(im, mode, inputs),
			CreateYInputAxis(im, mode, inputs)) {
		}

		private static InputIntAxis CreateXInputAxis(InputManager im, AxisCombineMode mode, IInput2Axis<int>[] inputs) {
			// Index i of xInputs holds the X axis of input i, keeping the caller's order, which
			// decides the result under FirstNonZero.
			IInputAxis<int>[] xInputs = new IInputAxis<int>[inputs.Length];
			for(int i = 0; i < inputs.Length; i++)
				xInputs[i] = inputs[i].X;

			return new MultiInputIntAxis(im, mode, xInputs);
		}
		private static InputIntAxis CreateYInputAxis(InputManager im, AxisCombineMode mode, IInput2Axis<int>[] inputs) {
			IInputAxis<int>[] yInputs = new IInputAxis<int>[inputs.Length];
			for(int i = 0; i < inputs.Length; i++)
				yInputs[i] = inputs[i].Y;

			return new MultiInputIntAxis(im, mode, yInputs);
		}
	}
}
