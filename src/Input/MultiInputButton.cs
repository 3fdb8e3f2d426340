/*
 * Presents one button whose state depends on how many of several source buttons are down, with the
 * ButtonCombineMode choosing the rule. IsDown and WasDown count the same way over the current and
 * previous states.
 */
using System;

namespace Ixmeno.Input {
	public class MultiInputButton : InputButton {
		private readonly InputManager _im;
		private readonly ButtonCombineMode _mode;
		private readonly IInputButton[] _inputs;

		public override bool IsDown {
			get {
				int countDown = 0;
				foreach(IInputButton button in _inputs) {
					if(button.IsDown)
						countDown++;
				}

				return GetStateForCount(countDown);
			}
		}

		public override bool WasDown {
			get {
				int countDown = 0;
				foreach(IInputButton button in _inputs) {
					if(button.WasDown)
						countDown++;
				}

				return GetStateForCount(countDown);
			}
		}


		public MultiInputButton(InputManager im, ButtonCombineMode mode, params IInputButton[] inputs) {
			if(im == null)
				throw new ArgumentNullException(nameof(im));
			if(inputs == null)
				throw new ArgumentNullException(nameof(inputs));

			_im = im;
			_mode = mode;
			_inputs = (IInputButton[])inputs.Clone();
		}

		/// <summary>
		/// With 3 inputs and 2 of them down, only Any is true. With no inputs at all, All and None
		/// are both true, since a count of 0 equals the length of 0.
		/// </summary>
		private bool GetStateForCount(int countDown) {
			switch(_mode) {
			case ButtonCombineMode.All:
				return countDown == _inputs.Length;
			case ButtonCombineMode.Any:
				return countDown >= 1;
			case ButtonCombineMode.One:
				return countDown == 1;
			case ButtonCombineMode.None:
				return countDown == 0;
			default:
				throw new NotSupportedException($"Unknown {nameof(ButtonCombineMode)} '{_mode}'.");
			}
		}

		protected sealed override InputManager GetInputManager() {
			return _im;
		}
	}
}
