/*
 * Presents one float axis whose current and previous values are folded from several source axes
 * under an AxisCombineMode. The fold starts from the first input and passes each later one through
 * UpdateValue, which may end it early. Value and PrevValue run the same fold, so the two stay
 * comparable.
 */
using System;

namespace Ixmeno.Input {
	public class MultiInputAxis : InputAxis {
		private readonly InputManager _im;
		private readonly AxisCombineMode _mode;
		private readonly IInputAxis<float>[] _inputs;

		public override float Value {
			get {
				// With no inputs the result is 0. With one input it is that input's value and the
				// mode is never examined, so an unknown mode only throws once there are two or
				// more inputs.
				float v = _inputs.Length > 0 ? _inputs[0].Value : 0;

				for(int i = 1; i < _inputs.Length; i++) {
					UpdateValue(ref v, _inputs[i].Value, out bool stop);
					if(stop)
						break;
				}

				return v;
			}
		}

		public override float PrevValue {
			get {
				float v = _inputs.Length > 0 ? _inputs[0].PrevValue : 0;

				for(int i = 1; i < _inputs.Length; i++) {
					UpdateValue(ref v, _inputs[i].PrevValue, out bool stop);
					if(stop)
						break;
				}

				return v;
			}
		}


		public MultiInputAxis(InputManager im, AxisCombineMode mode, params IInputAxis<float>[] inputs) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));
			if(inputs == null)
				throw new ArgumentNullException(nameof(inputs));

			_im = im;
			_mode = mode;
			// The array is copied, so later changes to the caller's array do not alter these
			// inputs.
			_inputs = (IInputAxis<float>[])inputs.Clone();
		}


		/// <summary>
		/// Folds nextValue into curValue. For example, FirstNonZero over 0, 0.3, 0.8 settles on 0.3
		/// and sets stop, so 0.8 is never read.
		/// </summary>
		private void UpdateValue(ref float curValue, float nextValue, out bool stop) {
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
				// Exact comparison, so a tiny nonzero value such as 1e-7 still counts as nonzero
				// and wins.
				// A nonzero value already held is the first one and stays.
				if(curValue.Equals(0)) // Yay, floating points...
					curValue = nextValue;
				stop = !curValue.Equals(0);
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
