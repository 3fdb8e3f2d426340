/*
 * Integer counterpart of the float multi-axis. Value and PrevValue start from the first input and
 * fold in each later input under the AxisCombineMode, stopping early when UpdateValue says so.
 */
using System;

namespace Ixmeno.Input {
	public class MultiInputIntAxis : InputIntAxis {
		private readonly InputManager _im;
		private readonly AxisCombineMode _mode;
		private readonly IInputAxis<int>[] _inputs;

		public override int Value {
			get {
				// Empty inputs give 0, and a single input is returned as is without the mode being
				// checked.
				int v = _inputs.Length > 0 ? _inputs[0].Value : 0;

				for(int i = 1; i < _inputs.Length; i++) {
					UpdateValue(ref v, _inputs[i].Value, out bool stop);
					if(stop)
						break;
				}

				return v;
			}
		}

		public override int PrevValue {
			get {
				int v = _inputs.Length > 0 ? _inputs[0].PrevValue : 0;

				for(int i = 1; i < _inputs.Length; i++) {
					UpdateValue(ref v, _inputs[i].PrevValue, out bool stop);
					if(stop)
						break;
				}

				return v;
			}
		}


		public MultiInputIntAxis(InputManager im, AxisCombineMode mode, params IInputAxis<int>[] inputs) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));
			if(inputs == null)
				throw new ArgumentNullException(nameof(inputs));

			_im = im;
			_mode = mode;
			// Copying the array keeps later edits of the caller's array out of this axis.
			_inputs = (IInputAxis<int>[])inputs.Clone();
		}


		/// <summary>
		/// Int comparison is exact, so FirstNonZero over 0, 0, 4, 7 gives 4 and stops there. Under
		/// Multiply, any 0 among the inputs makes the result 0.
		/// </summary>
		private void UpdateValue(ref int curValue, int nextValue, out bool stop) {
			switch(_mode) {
			case AxisCombineMode.Add:
				curValue += nextValue;
				break;
			case AxisCombineMode.Multiply:
				curValue *= nextValue;
				break;
			case AxisCombineMode.Min:
				curValue = curValue.Min(nextValue);
				break;
			case AxisCombineMode.Max:
				curValue = curValue.Max(nextValue);
				break;
			case AxisCombineMode.FirstNonZero:
				// A nonzero value already held is the first one and stays.
				if(curValue == 0)
					curValue = nextValue;
				stop = curValue != 0;
				return;
			default:
				throw new NotSupportedException($"Unknown {nameof(AxisCombineMode)} '{_mode}'.");
			}

			stop = false;
		}

		protected sealed override InputManager GetInputManager() {
			return _im;
		}
	}
}
