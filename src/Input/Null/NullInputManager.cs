/*
 * Input manager with no real device: state updates, clearing and overrides do nothing, and the
 * mouse and keyboard ignore every request. The buttons and axes it creates start at false or 0 and
 * pass that value to the InputFilter, if one is set. This means a filter can still feed input
 * through this manager.
 */
using System;

namespace Ixmeno.Input.Null {
	public class NullInputManager : InputManager {
		public override Mouse Mouse { get; }
		public override Keyboard Keyboard { get; }
		public override IInputFilter InputFilter { get; set; }
		
		
		public NullInputManager() : base() {
			Mouse = new NullMouse(this);
			Keyboard = new NullKeyboard(this);
		}
		
	
		public override void ClearAllInputs() {}
		
		/// <summary>
		/// Each override request is discarded without storing the replacement.
		/// </summary>
		public override void OverrideButton(InputButtonID id, IInputButton overrideWith) {}

		public override void OverrideAxis(InputAxisID id, IInputAxis<float> overrideWith) {}
		public override void OverrideIntAxis(InputIntAxisID id, IInputAxis<int> overrideWith) {}

		/// <summary>
		/// Debug text is just the runtime type name, as there is no state to report.
		/// </summary>
		public override string GetDebugText() {
			return GetType().Name;
		}

		protected override void UpdateState() {}


		/// <summary>
		/// NullInputButton here names the nested class below, which shadows the same-named class in
		/// this namespace because nested types are found first. The same holds for both axis
		/// factories.
		/// </summary>
		protected override InputButton CreateButton(InputButtonID btn) {
			return new NullInputButton(this, btn);
		}

		protected override InputAxis CreateFloatAxis(InputAxisID axis) {
			return new NullInputAxis(this, axis);
		}

		protected override InputIntAxis CreateIntAxis(InputIntAxisID axis) {
			return new NullInputIntAxis(this, axis);
		}

		
		
		private class NullInputButton : InputButton {
			private readonly InputManager _im;
			private readonly InputButtonID _id;
			public override bool IsDown { get {
				bool result = false;
				// The filter may set result through the ref argument. With no filter set, the
				// button stays up.
				_im.InputFilter?.FilterIsDown(_id, this, ref result);
				return result;
			} }
			
			public override bool WasDown { get {
				bool result = false;
				_im.InputFilter?.FilterWasDown(_id, this, ref result);
				return result;
			} }
			
			
			public NullInputButton(InputManager im, InputButtonID id) {
				if(im == null)
					throw new ArgumentNullException(nameof(im));
				
				_im = im;
				_id = id;
			}

			protected override InputManager GetInputManager() {
				return _im;
			}
		}



		private class NullInputAxis : InputAxis {
			private readonly InputManager _im;
			private readonly InputAxisID _id;
			public override float Value { get {
				float result = 0;
				// Same pattern as the button: the value is 0 unless the filter writes one through
				// result.
				_im.InputFilter?.FilterValue(_id, this, ref result);
				return result;
			}}
			
			public override float PrevValue { get {
				float result = 0;
				_im.InputFilter?.FilterPrevValue(_id, this, ref result);
				return result;
			}}
			
			
			public NullInputAxis(InputManager im, InputAxisID id) {
				// Same null check as the button's constructor, written as a throw expression.
				_im = im ?? throw new ArgumentNullException(nameof(im));
				_id = id;
			}

			protected override InputManager GetInputManager() {
				return _im;
			}
		}



		private class NullInputIntAxis : InputIntAxis {
			private readonly InputManager _im;
			private readonly InputIntAxisID _id;
			public override int Value { get {
				int result = 0;
				_im.InputFilter?.FilterValue(_id, this, ref result);
				return result;
			}}
			
			public override int PrevValue { get {
				int result = 0;
				_im.InputFilter?.FilterPrevValue(_id, this, ref result);
				return result;
			}}
			
			
			public NullInputIntAxis(InputManager im, InputIntAxisID id) {
				_im = im ?? throw new ArgumentNullException(nameof(im));
				_id = id;
			}

			protected override InputManager GetInputManager() {
				return _im;
			}
		}


		/// <summary>
		/// Mouse whose location and trap calls do nothing. Button and axis reads still go to the
		/// manager through the Mouse base class.
		/// </summary>
		private class NullMouse : Mouse {
			public NullMouse(InputManager im) : base(im) {}
			
			public override void SetLocation(Geometry.IntVector2 loc) {}
			public override void Trap() {}
			public override void Trap(Geometry.IntRect area) {}
			public override void Untrap() {}
		}

		private class NullKeyboard : Keyboard {
			public NullKeyboard(InputManager im) : base(im) {}
			
			/// <summary>
			/// Added handlers are discarded, so none can be raised from here.
			/// </summary>
			public override event EventHandler<CharTypedEventArgs> CharTyped { add {} remove {} }
			
			/// <summary>
			/// The queue is always empty, so DequeueTypedChar and PeekTypedChar always throw.
			/// Callers must check this count first.
			/// </summary>
			public override int TypedCharacterCount => 0;
			
			public override char DequeueTypedChar() {
				throw new InvalidOperationException("Type character queue is empty.");
			}
			public override char PeekTypedChar() {
				throw new InvalidOperationException("Type character queue is empty.");
			}

			public override ViKey GetPlatformCmdCtrlKey() {
				return ViKey.Control;
			}
			
			public override void EnableIME(Geometry.IntRect textBoxRect) {}
			public override void DisableIME() {}
		}
	}
}
