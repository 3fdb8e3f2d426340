/*
 * Provides a keyboard facade over a shared InputManager and adds hotkey (key-combination)
 * detection on top of its per-key InputButton states. Every named key property and the three
 * indexers look up the same manager by InputButtonID, so the keyboard holds no key state of its
 * own. The HotkeyDown/HotkeyWasDown array overloads hold the combination logic, and the 1-, 2- and
 * 3-key overloads fill reused per-thread arrays and forward to them. HotkeyPressed and
 * HotkeyReleased combine those two checks. CreateHotkey wraps a combination in an InputButton that
 * re-evaluates it on every property read, while typed characters, the platform Command/Ctrl choice
 * and IME control are left to subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixmeno.Geometry;

namespace Ixmeno.Input
{
	public abstract class Keyboard
	{
		/// <summary>
		/// Shared input state that every key property, indexer and HotkeyInputButton reads from; it
		/// is set once by the constructor and never replaced.
		/// </summary>
		protected readonly InputManager _im;
		/// <summary>
		/// Each Hw property is a read-through lookup into the manager on every access, so it
		/// reflects whatever state the manager currently holds for that InputButtonID rather than a
		/// cached value.
		/// </summary>
		public InputButton HwD0 => _im[InputButtonID.HwKeyD0];
		public InputButton HwD1 => _im[InputButtonID.HwKeyD1];
		public InputButton HwD2 => _im[InputButtonID.HwKeyD2];
		public InputButton HwD3 => _im[InputButtonID.HwKeyD3];
		public InputButton HwD4 => _im[InputButtonID.HwKeyD4];
		public InputButton HwD5 => _im[InputButtonID.HwKeyD5];
		public InputButton HwD6 => _im[InputButtonID.HwKeyD6];
		public InputButton HwD7 => _im[InputButtonID.HwKeyD7];
		public InputButton HwD8 => _im[InputButtonID.HwKeyD8];
		public InputButton HwD9 => _im[InputButtonID.HwKeyD9];
		public InputButton HwA => _im[InputButtonID.HwKeyA];
		public InputButton HwB => _im[InputButtonID.HwKeyB];
		public InputButton HwC => _im[InputButtonID.HwKeyC];
		public InputButton HwD => _im[InputButtonID.HwKeyD];
		public InputButton HwE => _im[InputButtonID.HwKeyE];
		public InputButton HwF => _im[InputButtonID.HwKeyF];
		public InputButton HwG => _im[InputButtonID.HwKeyG];
		public InputButton HwH => _im[InputButtonID.HwKeyH];
		public InputButton HwI => _im[InputButtonID.HwKeyI];
		public InputButton HwJ => _im[InputButtonID.HwKeyJ];
		public InputButton HwK => _im[InputButtonID.HwKeyK];
		public InputButton HwL => _im[InputButtonID.HwKeyL];
		public InputButton HwM => _im[InputButtonID.HwKeyM];
		public InputButton HwN => _im[InputButtonID.HwKeyN];
		public InputButton HwO => _im[InputButtonID.HwKeyO];
		public InputButton HwP => _im[InputButtonID.HwKeyP];
		public InputButton HwQ => _im[InputButtonID.HwKeyQ];
		public InputButton HwR => _im[InputButtonID.HwKeyR];
		public InputButton HwS => _im[InputButtonID.HwKeyS];
		public InputButton HwT => _im[InputButtonID.HwKeyT];
		public InputButton HwU => _im[InputButtonID.HwKeyU];
		public InputButton HwV => _im[InputButtonID.HwKeyV];
		public InputButton HwW => _im[InputButtonID.HwKeyW];
		public InputButton HwX => _im[InputButtonID.HwKeyX];
		public InputButton HwY => _im[InputButtonID.HwKeyY];
		public InputButton HwZ => _im[InputButtonID.HwKeyZ];
		public InputButton HwQuote => _im[InputButtonID.HwKeyQuote];
		public InputButton HwBackspace => _im[InputButtonID.HwKeyBackspace];
		public InputButton HwBackslashPipe => _im[InputButtonID.HwKeyBackslashPipe];
		public InputButton HwCapsLock => _im[InputButtonID.HwKeyCapsLock];
		public InputButton HwColon => _im[InputButtonID.HwKeyColon];
		public InputButton HwCommaLesser => _im[InputButtonID.HwKeyCommaLesser];
		public InputButton HwDelete => _im[InputButtonID.HwKeyDelete];
		public InputButton HwDownArrow => _im[InputButtonID.HwKeyDownArrow];
		public InputButton HwEnd => _im[InputButtonID.HwKeyEnd];
		public InputButton HwPlusEquals => _im[InputButtonID.HwKeyPlusEquals];
		public InputButton HwEscape => _im[InputButtonID.HwKeyEscape];
		public InputButton HwF1 => _im[InputButtonID.HwKeyF1];
		public InputButton HwF2 => _im[InputButtonID.HwKeyF2];
		public InputButton HwF3 => _im[InputButtonID.HwKeyF3];
		public InputButton HwF4 => _im[InputButtonID.HwKeyF4];
		public InputButton HwF5 => _im[InputButtonID.HwKeyF5];
		public InputButton HwF6 => _im[InputButtonID.HwKeyF6];
		public InputButton HwF7 => _im[InputButtonID.HwKeyF7];
		public InputButton HwF8 => _im[InputButtonID.HwKeyF8];
		public InputButton HwF9 => _im[InputButtonID.HwKeyF9];
		public InputButton HwF10 => _im[InputButtonID.HwKeyF10];
		public InputButton HwF11 => _im[InputButtonID.HwKeyF11];
		public InputButton HwF12 => _im[InputButtonID.HwKeyF12];
		public InputButton HwF13 => _im[InputButtonID.HwKeyF13];
		public InputButton HwF14 => _im[InputButtonID.HwKeyF14];
		public InputButton HwF15 => _im[InputButtonID.HwKeyF15];
		public InputButton HwTildeBacktick => _im[InputButtonID.HwKeyTildeBacktick];
		public InputButton HwHome => _im[InputButtonID.HwKeyHome];
		public InputButton HwInsert => _im[InputButtonID.HwKeyInsert];
		public InputButton HwLeftBracket => _im[InputButtonID.HwKeyLeftBracket];
		public InputButton HwLeftControl => _im[InputButtonID.HwKeyLeftControl];
		public InputButton HwLeftArrow => _im[InputButtonID.HwKeyLeftArrow];
		public InputButton HwLeftAlt => _im[InputButtonID.HwKeyLeftAlt];
		public InputButton HwLeftShift => _im[InputButtonID.HwKeyLeftShift];
		public InputButton HwMinusUnderscore => _im[InputButtonID.HwKeyMinusUnderscore];
		public InputButton HwNumLock => _im[InputButtonID.HwKeyNumLock];
		public InputButton HwNumPad0 => _im[InputButtonID.HwKeyNumPad0];
		public InputButton HwNumPad1 => _im[InputButtonID.HwKeyNumPad1];
		public InputButton HwNumPad2 => _im[InputButtonID.HwKeyNumPad2];
		public InputButton HwNumPad3 => _im[InputButtonID.HwKeyNumPad3];
		public InputButton HwNumPad4 => _im[InputButtonID.HwKeyNumPad4];
		public InputButton HwNumPad5 => _im[InputButtonID.HwKeyNumPad5];
		public InputButton HwNumPad6 => _im[InputButtonID.HwKeyNumPad6];
		public InputButton HwNumPad7 => _im[InputButtonID.HwKeyNumPad7];
		public InputButton HwNumPad8 => _im[InputButtonID.HwKeyNumPad8];
		public InputButton HwNumPad9 => _im[InputButtonID.HwKeyNumPad9];
		public InputButton HwNumPadEnter => _im[InputButtonID.HwKeyNumPadEnter];
		public InputButton HwNumPadMinus => _im[InputButtonID.HwKeyNumPadMinus];
		public InputButton HwNumPadPeriod => _im[InputButtonID.HwKeyNumPadPeriod];
		public InputButton HwNumPadPlus => _im[InputButtonID.HwKeyNumPadPlus];
		public InputButton HwNumPadSlash => _im[InputButtonID.HwKeyNumPadSlash];
		public InputButton HwNumPadStar => _im[InputButtonID.HwKeyNumPadStar];
		public InputButton HwPageDown => _im[InputButtonID.HwKeyPageDown];
		public InputButton HwPageUp => _im[InputButtonID.HwKeyPageUp];
		public InputButton HwPause => _im[InputButtonID.HwKeyPause];
		public InputButton HwPeriodGreater => _im[InputButtonID.HwKeyPeriodGreater];
		public InputButton HwRightBracket => _im[InputButtonID.HwKeyRightBracket];
		public InputButton HwRightControl => _im[InputButtonID.HwKeyRightControl];
		public InputButton HwEnter => _im[InputButtonID.HwKeyEnter];
		public InputButton HwRightArrow => _im[InputButtonID.HwKeyRightArrow];
		public InputButton HwRightAlt => _im[InputButtonID.HwKeyRightAlt];
		public InputButton HwRightShift => _im[InputButtonID.HwKeyRightShift];
		public InputButton HwScrollLock => _im[InputButtonID.HwKeyScrollLock];
		public InputButton HwSlashQuestion => _im[InputButtonID.HwKeySlashQuestion];
		public InputButton HwSpace => _im[InputButtonID.HwKeySpace];
		public InputButton HwPrintScreen => _im[InputButtonID.HwKeyPrintScreen];
		public InputButton HwTab => _im[InputButtonID.HwKeyTab];
		public InputButton HwUpArrow => _im[InputButtonID.HwKeyUpArrow];
		public InputButton HwLeftCommand => _im[InputButtonID.HwKeyLeftCommand];
		public InputButton HwRightCommand => _im[InputButtonID.HwKeyRightCommand];
		public InputButton HwApps => _im[InputButtonID.HwKeyApps];

		/// <summary>
		/// The Vi properties mirror the Hw set through separate ViKey InputButtonIDs, but the
		/// modifiers are not split into left and right: there is a single ViControl, ViAlt, ViShift
		/// and ViCommand.
		/// </summary>
		public InputButton ViD0 => _im[InputButtonID.ViKeyD0];
		public InputButton ViD1 => _im[InputButtonID.ViKeyD1];
		public InputButton ViD2 => _im[InputButtonID.ViKeyD2];
		public InputButton ViD3 => _im[InputButtonID.ViKeyD3];
		public InputButton ViD4 => _im[InputButtonID.ViKeyD4];
		public InputButton ViD5 => _im[InputButtonID.ViKeyD5];
		public InputButton ViD6 => _im[InputButtonID.ViKeyD6];
		public InputButton ViD7 => _im[InputButtonID.ViKeyD7];
		public InputButton ViD8 => _im[InputButtonID.ViKeyD8];
		public InputButton ViD9 => _im[InputButtonID.ViKeyD9];
		public InputButton ViA => _im[InputButtonID.ViKeyA];
		public InputButton ViB => _im[InputButtonID.ViKeyB];
		public InputButton ViC => _im[InputButtonID.ViKeyC];
		public InputButton ViD => _im[InputButtonID.ViKeyD];
		public InputButton ViE => _im[InputButtonID.ViKeyE];
		public InputButton ViF => _im[InputButtonID.ViKeyF];
		public InputButton ViG => _im[InputButtonID.ViKeyG];
		public InputButton ViH => _im[InputButtonID.ViKeyH];
		public InputButton ViI => _im[InputButtonID.ViKeyI];
		public InputButton ViJ => _im[InputButtonID.ViKeyJ];
		public InputButton ViK => _im[InputButtonID.ViKeyK];
		public InputButton ViL => _im[InputButtonID.ViKeyL];
		public InputButton ViM => _im[InputButtonID.ViKeyM];
		public InputButton ViN => _im[InputButtonID.ViKeyN];
		public InputButton ViO => _im[InputButtonID.ViKeyO];
		public InputButton ViP => _im[InputButtonID.ViKeyP];
		public InputButton ViQ => _im[InputButtonID.ViKeyQ];
		public InputButton ViR => _im[InputButtonID.ViKeyR];
		public InputButton ViS => _im[InputButtonID.ViKeyS];
		public InputButton ViT => _im[InputButtonID.ViKeyT];
		public InputButton ViU => _im[InputButtonID.ViKeyU];
		public InputButton ViV => _im[InputButtonID.ViKeyV];
		public InputButton ViW => _im[InputButtonID.ViKeyW];
		public InputButton ViX => _im[InputButtonID.ViKeyX];
		public InputButton ViY => _im[InputButtonID.ViKeyY];
		public InputButton ViZ => _im[InputButtonID.ViKeyZ];
		public InputButton ViQuote => _im[InputButtonID.ViKeyQuote];
		public InputButton ViBackspace => _im[InputButtonID.ViKeyBackspace];
		public InputButton ViBackslashPipe => _im[InputButtonID.ViKeyBackslashPipe];
		public InputButton ViCapsLock => _im[InputButtonID.ViKeyCapsLock];
		public InputButton ViColon => _im[InputButtonID.ViKeyColon];
		public InputButton ViCommaLesser => _im[InputButtonID.ViKeyCommaLesser];
		public InputButton ViDelete => _im[InputButtonID.ViKeyDelete];
		public InputButton ViDownArrow => _im[InputButtonID.ViKeyDownArrow];
		public InputButton ViEnd => _im[InputButtonID.ViKeyEnd];
		public InputButton ViPlusEquals => _im[InputButtonID.ViKeyPlusEquals];
		public InputButton ViEscape => _im[InputButtonID.ViKeyEscape];
		public InputButton ViF1 => _im[InputButtonID.ViKeyF1];
		public InputButton ViF2 => _im[InputButtonID.ViKeyF2];
		public InputButton ViF3 => _im[InputButtonID.ViKeyF3];
		public InputButton ViF4 => _im[InputButtonID.ViKeyF4];
		public InputButton ViF5 => _im[InputButtonID.ViKeyF5];
		public InputButton ViF6 => _im[InputButtonID.ViKeyF6];
		public InputButton ViF7 => _im[InputButtonID.ViKeyF7];
		public InputButton ViF8 => _im[InputButtonID.ViKeyF8];
		public InputButton ViF9 => _im[InputButtonID.ViKeyF9];
		public InputButton ViF10 => _im[InputButtonID.ViKeyF10];
		public InputButton ViF11 => _im[InputButtonID.ViKeyF11];
		public InputButton ViF12 => _im[InputButtonID.ViKeyF12];
		public InputButton ViF13 => _im[InputButtonID.ViKeyF13];
		public InputButton ViF14 => _im[InputButtonID.ViKeyF14];
		public InputButton ViF15 => _im[InputButtonID.ViKeyF15];
		public InputButton ViTildeBacktick => _im[InputButtonID.ViKeyTildeBacktick];
		public InputButton ViHome => _im[InputButtonID.ViKeyHome];
		public InputButton ViInsert => _im[InputButtonID.ViKeyInsert];
		public InputButton ViLeftBracket => _im[InputButtonID.ViKeyLeftBracket];
		/// <summary>
		/// ViControl, ViAlt, ViShift and ViCommand are the four keys in the default
		/// HotkeyExclusiveModifiers list, so the exclusive-modifier check works on these Vi
		/// modifiers and not on the Hw left/right keys.
		/// </summary>
		public InputButton ViControl => _im[InputButtonID.ViKeyControl];
		public InputButton ViLeftArrow => _im[InputButtonID.ViKeyLeftArrow];
		public InputButton ViAlt => _im[InputButtonID.ViKeyAlt];
		public InputButton ViShift => _im[InputButtonID.ViKeyShift];
		public InputButton ViMinusUnderscore => _im[InputButtonID.ViKeyMinusUnderscore];
		public InputButton ViNumLock => _im[InputButtonID.ViKeyNumLock];
		public InputButton ViNumPad0 => _im[InputButtonID.ViKeyNumPad0];
		public InputButton ViNumPad1 => _im[InputButtonID.ViKeyNumPad1];
		public InputButton ViNumPad2 => _im[InputButtonID.ViKeyNumPad2];
		public InputButton ViNumPad3 => _im[InputButtonID.ViKeyNumPad3];
		public InputButton ViNumPad4 => _im[InputButtonID.ViKeyNumPad4];
		public InputButton ViNumPad5 => _im[InputButtonID.ViKeyNumPad5];
		public InputButton ViNumPad6 => _im[InputButtonID.ViKeyNumPad6];
		public InputButton ViNumPad7 => _im[InputButtonID.ViKeyNumPad7];
		public InputButton ViNumPad8 => _im[InputButtonID.ViKeyNumPad8];
		public InputButton ViNumPad9 => _im[InputButtonID.ViKeyNumPad9];
		public InputButton ViNumPadMinus => _im[InputButtonID.ViKeyNumPadMinus];
		public InputButton ViNumPadPeriod => _im[InputButtonID.ViKeyNumPadPeriod];
		public InputButton ViNumPadPlus => _im[InputButtonID.ViKeyNumPadPlus];
		public InputButton ViNumPadSlash => _im[InputButtonID.ViKeyNumPadSlash];
		public InputButton ViNumPadStar => _im[InputButtonID.ViKeyNumPadStar];
		public InputButton ViPageDown => _im[InputButtonID.ViKeyPageDown];
		public InputButton ViPageUp => _im[InputButtonID.ViKeyPageUp];
		public InputButton ViPause => _im[InputButtonID.ViKeyPause];
		public InputButton ViPeriodGreater => _im[InputButtonID.ViKeyPeriodGreater];
		public InputButton ViRightBracket => _im[InputButtonID.ViKeyRightBracket];
		public InputButton ViEnter => _im[InputButtonID.ViKeyEnter];
		public InputButton ViRightArrow => _im[InputButtonID.ViKeyRightArrow];
		public InputButton ViScrollLock => _im[InputButtonID.ViKeyScrollLock];
		public InputButton ViSlashQuestion => _im[InputButtonID.ViKeySlashQuestion];
		public InputButton ViSpace => _im[InputButtonID.ViKeySpace];
		public InputButton ViPrintScreen => _im[InputButtonID.ViKeyPrintScreen];
		public InputButton ViTab => _im[InputButtonID.ViKeyTab];
		public InputButton ViUpArrow => _im[InputButtonID.ViKeyUpArrow];
		public InputButton ViCommand => _im[InputButtonID.ViKeyCommand];
		public InputButton ViApps => _im[InputButtonID.ViKeyApps];

		/// <summary>
		/// All three key enums are mapped to an InputButtonID by their ToInputButtonID extension
		/// and then resolved through the same manager, so a Key, HwKey or ViKey naming the same ID
		/// return the same button.
		/// </summary>
		public InputButton this[Key key] => _im[key.ToInputButtonID()];
		public InputButton this[HwKey hwKey] => _im[hwKey.ToInputButtonID()];
		public InputButton this[ViKey viKey] => _im[viKey.ToInputButtonID()];

		/// <summary>
		/// This is a lazy iterator: nothing is looked up until it is enumerated, and each
		/// enumeration walks every value of Key in Enum.GetValues order and resolves its button at
		/// that moment.
		/// </summary>
		public IEnumerable<KeyValuePair<Key, InputButton>> AllKeys
		{
			get
			{
				foreach (Key key in Enum.GetValues(typeof(Key)))
				{
					yield return new KeyValuePair<Key, InputButton>(key, this[key]);
				}
			}
		}

		/// <summary>
		/// Lazily pairs every HwKey enum value with its current button each time it is enumerated,
		/// in the same way as AllKeys.
		/// </summary>
		public IEnumerable<KeyValuePair<HwKey, InputButton>> AllHwKeys
		{
			get
			{
				foreach (HwKey hwKey in Enum.GetValues(typeof(HwKey)))
				{
					yield return new KeyValuePair<HwKey, InputButton>(hwKey, this[hwKey]);
				}
			}
		}

		/// <summary>
		/// Lazily pairs every ViKey enum value with its current button each time it is enumerated,
		/// in the same way as AllKeys.
		/// </summary>
		public IEnumerable<KeyValuePair<ViKey, InputButton>> AllViKeys
		{
			get
			{
				foreach (ViKey viKey in Enum.GetValues(typeof(ViKey)))
				{
					yield return new KeyValuePair<ViKey, InputButton>(viKey, this[viKey]);
				}
			}
		}

		/// <summary>
		/// Modifier keys considered "mutually exclusive" for when it comes to hotkey detection.
		/// </summary>
		public List<Key> HotkeyExclusiveModifiers { get; } =
			new List<Key>
			{
				Key.ViShift, Key.ViControl, Key.ViAlt, Key.ViCommand
			};

		/// <summary>
		/// Raised by the concrete keyboard when a character is typed; the timing and threading of
		/// the event belong to the subclass.
		/// </summary>
		public abstract event EventHandler<CharTypedEventArgs> CharTyped;

		/// <summary>
		/// Returns the number of typed characters that have been received but have not
		/// been dequeued with <see cref="DequeueTypedChar"/> / not reset with
		/// <see cref="InputManager.ResetForNewFrame"/>.
		/// </summary>
		public abstract int TypedCharacterCount { get; }

		/// <summary>
		/// Subclasses supply the manager; it is stored without a null check, so a null here only
		/// fails later, on the first key lookup.
		/// </summary>
		protected Keyboard(InputManager im)
		{
			_im = im;
		}

		/// <summary>
		/// Reused per-thread one-key buffer so single-key hotkey calls don't allocate; ThreadStatic
		/// gives each thread its own array, created lazily on first use because a field initializer
		/// would run for only one thread. HotkeyDown, HotkeyWasDown, HotkeyPressed and
		/// HotkeyReleased share it, which works because each writes its key and passes the array
		/// straight down before returning.
		/// </summary>
		[ThreadStatic]
		private static Key[] s_tempKeys1;
		public bool HotkeyDown(Key key, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys1 ?? (s_tempKeys1 = new Key[1]));
			tempKeys[0] = key;
			return HotkeyDown(tempKeys, exclusiveModifiers);
		}
		/// <summary>
		/// Converts the HwKey to a Key and uses the single-key Key path; the ViKey overload below
		/// does the same.
		/// </summary>
		public bool HotkeyDown(HwKey key, bool exclusiveModifiers = true)
			=> HotkeyDown(key.ToKey(), exclusiveModifiers);
		public bool HotkeyDown(ViKey key, bool exclusiveModifiers = true)
			=> HotkeyDown(key.ToKey(), exclusiveModifiers);
		/// <summary>
		/// Two-key counterpart of s_tempKeys1, shared in the same way by all four hotkey query
		/// families on the current thread.
		/// </summary>
		[ThreadStatic]
		private static Key[] s_tempKeys2;
		public bool HotkeyDown(Key key1, Key key2, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys2 ?? (s_tempKeys2 = new Key[2]));
			tempKeys[0] = key1;
			tempKeys[1] = key2;
			return HotkeyDown(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyDown(HwKey key1, HwKey key2, bool exclusiveModifiers = true)
			=> HotkeyDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
		public bool HotkeyDown(ViKey key1, ViKey key2, bool exclusiveModifiers = true)
			=> HotkeyDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
		/// <summary>
		/// Three-key counterpart of s_tempKeys1, shared in the same way by all four hotkey query
		/// families on the current thread.
		/// </summary>
		[ThreadStatic]
		private static Key[] s_tempKeys3;
		public bool HotkeyDown(Key key1, Key key2, Key key3,
			bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys3 ?? (s_tempKeys3 = new Key[3]));
			tempKeys[0] = key1;
			tempKeys[1] = key2;
			tempKeys[2] = key3;
			return HotkeyDown(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyDown(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true)
			=> HotkeyDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
		public bool HotkeyDown(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true)
			=> HotkeyDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
		/// <summary>
		/// Per-thread scratch set of held exclusive modifiers. Every return from the exclusive path
		/// leaves it empty, either by Clear on a false result or because Count is already 0 on a
		/// true one, so the next call starts clean.
		/// </summary>
		[ThreadStatic]
		private static HashSet<Key> s_tempKeySet;
		/// <summary>
		/// True when every key in hotkeys IsDown and, if exclusiveModifiers is set, no exclusive
		/// modifier is held unless it is itself part of the combination. An empty array yields true
		/// when no exclusive modifier is held, or always when exclusiveModifiers is false.
		/// </summary>
		public bool HotkeyDown(Key[] hotkeys, bool exclusiveModifiers = true)
		{
			// Example of why exclusive modifiers are important:
			// Tab is pressed plus Shift is held (for moving the Tab index back one).
			// Shift is the first key and should be ignored.

			if (hotkeys == null)
			{
				throw new ArgumentNullException(nameof(hotkeys));
			}

			// Example: hotkeys {ViControl, ViS} with Ctrl+S held gives current={ViControl}, then
			// ViControl is removed, so the result is true. With Ctrl+Shift+S held, ViShift stays
			// in current and the result is false.
			if (exclusiveModifiers)
			{
				// This set collects the exclusive modifiers that are down; each one is then struck
				// off as a matching hotkey key is found down, and any left over means the
				// combination has extra modifiers.
				var current = s_tempKeySet ?? (s_tempKeySet = new HashSet<Key>());

				// Figure out what currently rank as "exclusive modifiers" so we can remove those from the new combination.
				for (int i = 0; i < HotkeyExclusiveModifiers.Count; i++)
				{
					Key k = HotkeyExclusiveModifiers[i];
					if (this[k].IsDown)
						current.Add(k);
				}

				// Fetched once per call so that a ViPlatformCmdCtrl entry in hotkeys can cancel
				// whichever concrete modifier the subclass reports as the platform's Command/Ctrl
				// key.
				Key platformCmdCtrl = GetPlatformCmdCtrlKey().ToKey();

				for (int i = 0; i < hotkeys.Length; i++)
				{
					Key k2 = hotkeys[i];
					// Duplicate keys in hotkeys are harmless here, because removing a key that is
					// already gone from a HashSet does nothing.
					if (this[k2].IsDown)
					{
						// Modifiers can't "hotkey" themselves.
						current.Remove(k2);
						// ViPlatformCmdCtrl is not itself in the default exclusive list, so
						// without this step a held platform key such as ViControl would stay in
						// current and make a platform-neutral hotkey fail.
						if (k2 == Key.ViPlatformCmdCtrl)
						{
							current.Remove(platformCmdCtrl);
						}
						else if (k2 == platformCmdCtrl)
						{
							current.Remove(platformCmdCtrl);
						}
					}
					else
					{
						// The first key that is not down ends the check; the set is cleared first
						// so the next call on this thread doesn't inherit these modifiers.
						current.Clear();
						return false;
					}
				}

				// Leftover entries are held exclusive modifiers that no hotkey key accounted for.
				// For example, with hotkeys {ViTab} and Shift held, ViShift remains, so plain Tab
				// is not reported while Shift+Tab is down.
				if (current.Count > 0)
				{
					current.Clear();
					return false;
				}

				return true;
			}
			else
			{
				// Without exclusive modifiers, only the listed keys matter and extra held keys are
				// ignored, so {ViTab} is true while Shift+Tab is down. The scratch set is not
				// touched on this path.
				for (int i = 0; i < hotkeys.Length; i++)
				{
					Key k = hotkeys[i];
					if (!this[k].IsDown)
						return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Single-key form of HotkeyWasDown, reusing the same per-thread one-key buffer as
		/// HotkeyDown.
		/// </summary>
		public bool HotkeyWasDown(Key key, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys1 ?? (s_tempKeys1 = new Key[1]));
			tempKeys[0] = key;
			return HotkeyWasDown(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyWasDown(HwKey key, bool exclusiveModifiers = true)
			=> HotkeyWasDown(key.ToKey(), exclusiveModifiers);
		public bool HotkeyWasDown(ViKey key, bool exclusiveModifiers = true)
			=> HotkeyWasDown(key.ToKey(), exclusiveModifiers);
		/// <summary>
		/// Two-key form of HotkeyWasDown, reusing the shared per-thread two-key buffer.
		/// </summary>
		public bool HotkeyWasDown(Key key1, Key key2, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys2 ?? (s_tempKeys2 = new Key[2]));
			tempKeys[0] = key1;
			tempKeys[1] = key2;
			return HotkeyWasDown(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyWasDown(HwKey key1, HwKey key2, bool exclusiveModifiers = true)
			=> HotkeyWasDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
		public bool HotkeyWasDown(ViKey key1, ViKey key2, bool exclusiveModifiers = true)
			=> HotkeyWasDown(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
		/// <summary>
		/// Three-key form of HotkeyWasDown, reusing the shared per-thread three-key buffer.
		/// </summary>
		public bool HotkeyWasDown(Key key1, Key key2, Key key3, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys3 ?? (s_tempKeys3 = new Key[3]));
			tempKeys[0] = key1;
			tempKeys[1] = key2;
			tempKeys[2] = key3;
			return HotkeyWasDown(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyWasDown(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true)
			=> HotkeyWasDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
		public bool HotkeyWasDown(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true)
			=> HotkeyWasDown(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
		/// <summary>
		/// Same algorithm as the HotkeyDown array overload, but it reads each button's WasDown
		/// state instead of IsDown, for the combination, for the exclusive modifiers and for the
		/// platform key. It also shares the same per-thread scratch set and leaves it empty on
		/// every return.
		/// </summary>
		public bool HotkeyWasDown(Key[] hotkeys, bool exclusiveModifiers = true)
		{
			// Example of why exclusive modifiers are important:
			// Tab is pressed plus Shift is held (for moving the Tab index back one).
			// Shift is the first key and should be ignored.

			if (hotkeys == null)
			{
				throw new ArgumentNullException(nameof(hotkeys));
			}

			if (exclusiveModifiers)
			{
				var current = s_tempKeySet ?? (s_tempKeySet = new HashSet<Key>());

				// Figure out what currently rank as "exclusive modifiers" so we can remove those from the new combination.
				for (int i = 0; i < HotkeyExclusiveModifiers.Count; i++)
				{
					Key k = HotkeyExclusiveModifiers[i];
					// Modifiers are gathered from WasDown as well, so the exclusivity test is
					// judged against the same recorded state as the keys themselves.
					if (this[k].WasDown)
						current.Add(k);
				}

				Key platformCmdCtrl = GetPlatformCmdCtrlKey().ToKey();

				for (int i = 0; i < hotkeys.Length; i++)
				{
					Key k2 = hotkeys[i];
					if (this[k2].WasDown)
					{
						// Modifiers can't "hotkey" themselves.
						current.Remove(k2);
						if (k2 == Key.ViPlatformCmdCtrl)
						{
							current.Remove(platformCmdCtrl);
						}
						else if (k2 == platformCmdCtrl)
						{
							current.Remove(platformCmdCtrl);
						}
					}
					else
					{
						current.Clear();
						return false;
					}
				}

				if (current.Count > 0)
				{
					current.Clear();
					return false;
				}

				return true;
			}
			else
			{
				for (int i = 0; i < hotkeys.Length; i++)
				{
					Key k = hotkeys[i];
					if (!this[k].WasDown)
						return false;
				}

				return true;
			}
		}

		public bool HotkeyPressed(Key key, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys1 ?? (s_tempKeys1 = new Key[1]));
			tempKeys[0] = key;
			return HotkeyPressed(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyPressed(HwKey key, bool exclusiveModifiers = true)
			=> HotkeyPressed(key.ToKey(), exclusiveModifiers);
		public bool HotkeyPressed(ViKey key, bool exclusiveModifiers = true)
			=> HotkeyPressed(key.ToKey(), exclusiveModifiers);
		public bool HotkeyPressed(Key key1, Key key2, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys2 ?? (s_tempKeys2 = new Key[2]));
			tempKeys[0] = key1;
			tempKeys[1] = key2;
			return HotkeyPressed(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyPressed(HwKey key1, HwKey key2, bool exclusiveModifiers = true)
			=> HotkeyPressed(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
		public bool HotkeyPressed(ViKey key1, ViKey key2, bool exclusiveModifiers = true)
			=> HotkeyPressed(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
		public bool HotkeyPressed(Key key1, Key key2, Key key3, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys3 ?? (s_tempKeys3 = new Key[3]));
			tempKeys[0] = key1;
			tempKeys[1] = key2;
			tempKeys[2] = key3;
			return HotkeyPressed(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyPressed(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true)
			=> HotkeyPressed(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
		public bool HotkeyPressed(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true)
			=> HotkeyPressed(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
		/// <summary>
		/// Pressed means the exclusive combination is down now and its keys were not all down
		/// before, with the earlier check ignoring modifiers. Example: releasing Shift from a held
		/// Ctrl+Shift+S makes Ctrl+S down with exclusivity, but Ctrl and S were already down, so no
		/// press is reported.
		/// </summary>
		public bool HotkeyPressed(Key[] hotkeys, bool exclusiveModifiers = true)
			=> HotkeyDown(hotkeys, exclusiveModifiers) && !HotkeyWasDown(hotkeys, exclusiveModifiers: false);

		public bool HotkeyReleased(Key key, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys1 ?? (s_tempKeys1 = new Key[1]));
			tempKeys[0] = key;
			return HotkeyReleased(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyReleased(HwKey key, bool exclusiveModifiers = true)
			=> HotkeyReleased(key.ToKey(), exclusiveModifiers);
		public bool HotkeyReleased(ViKey key, bool exclusiveModifiers = true)
			=> HotkeyReleased(key.ToKey(), exclusiveModifiers);
		public bool HotkeyReleased(Key key1, Key key2, bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys2 ?? (s_tempKeys2 = new Key[2]));
			tempKeys[0] = key1;
			tempKeys[1] = key2;
			return HotkeyReleased(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyReleased(HwKey key1, HwKey key2, bool exclusiveModifiers = true)
			=> HotkeyReleased(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
		public bool HotkeyReleased(ViKey key1, ViKey key2, bool exclusiveModifiers = true)
			=> HotkeyReleased(key1.ToKey(), key2.ToKey(), exclusiveModifiers);
		public bool HotkeyReleased(Key key1, Key key2, Key key3,
			bool exclusiveModifiers = true)
		{
			Key[] tempKeys = (s_tempKeys3 ?? (s_tempKeys3 = new Key[3]));
			tempKeys[0] = key1;
			tempKeys[1] = key2;
			tempKeys[2] = key3;
			return HotkeyReleased(tempKeys, exclusiveModifiers);
		}
		public bool HotkeyReleased(HwKey key1, HwKey key2, HwKey key3, bool exclusiveModifiers = true)
			=> HotkeyReleased(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
		public bool HotkeyReleased(ViKey key1, ViKey key2, ViKey key3, bool exclusiveModifiers = true)
			=> HotkeyReleased(key1.ToKey(), key2.ToKey(), key3.ToKey(), exclusiveModifiers);
		/// <summary>
		/// Released means the combination is no longer down, judged with exclusiveModifiers, but
		/// was down under the same rule. Because of that, holding Ctrl+S and then adding Shift
		/// counts as a release of Ctrl+S, since the extra modifier makes HotkeyDown false.
		/// </summary>
		public bool HotkeyReleased(Key[] hotkeys, bool exclusiveModifiers = true)
			=> !HotkeyDown(hotkeys, exclusiveModifiers) && HotkeyWasDown(hotkeys, exclusiveModifiers);

		/// <summary>
		/// Params convenience form: the keys arrive as a Key array and are forwarded with exclusive
		/// modifiers turned on.
		/// </summary>
		public InputButton CreateHotkey(params Key[] hotkeys)
			=> CreateHotkey(hotkeys, exclusiveModifiers: true);
		/// <summary>
		/// Throws on a null array; an empty array is accepted and gives a hotkey whose result
		/// depends only on the exclusive-modifier check.
		/// </summary>
		public InputButton CreateHotkey(Key[] hotkeys, bool exclusiveModifiers = true)
		{
			if (hotkeys == null)
			{
				throw new ArgumentNullException(nameof(hotkeys));
			}

			return new HotkeyInputButton(this, hotkeys, exclusiveModifiers);
		}

		public InputButton CreateHotkey(params HwKey[] hotkeys)
			=> CreateHotkey(hotkeys, exclusiveModifiers: true);
		/// <summary>
		/// Converts each HwKey to a Key into a new array so the button always works on Key values,
		/// exactly like the Key overload.
		/// </summary>
		public InputButton CreateHotkey(HwKey[] hotkeys, bool exclusiveModifiers = true)
		{
			if (hotkeys == null)
			{
				throw new ArgumentNullException(nameof(hotkeys));
			}

			Key[] keys = new Key[hotkeys.Length];
			for (int i = 0; i < hotkeys.Length; i++)
			{
				keys[i] = hotkeys[i].ToKey();
			}
			return new HotkeyInputButton(this, keys, exclusiveModifiers);
		}

		public InputButton CreateHotkey(params ViKey[] hotkeys)
			=> CreateHotkey(hotkeys, exclusiveModifiers: true);
		/// <summary>
		/// ViKey counterpart of the HwKey overload: a null check, then a per-element ToKey
		/// conversion into a new array.
		/// </summary>
		public InputButton CreateHotkey(ViKey[] hotkeys, bool exclusiveModifiers = true)
		{
			if (hotkeys == null)
			{
				throw new ArgumentNullException(nameof(hotkeys));
			}

			Key[] keys = new Key[hotkeys.Length];
			for (int i = 0; i < hotkeys.Length; i++)
			{
				keys[i] = hotkeys[i].ToKey();
			}
			return new HotkeyInputButton(this, keys, exclusiveModifiers);
		}

		/// <summary>
		/// An InputButton whose state is not stored but recomputed from the keyboard's hotkey
		/// queries on each read, so it tracks the manager's current key states without needing its
		/// own updates.
		/// </summary>
		private class HotkeyInputButton : InputButton
		{
			private readonly Keyboard _kb;
			private readonly Key[] _keys;
			private readonly bool _exclusiveModifiers;

			/// <summary>
			/// Each read runs the full hotkey check and so uses the keyboard's per-thread scratch
			/// buffers on the reading thread.
			/// </summary>
			public override bool IsDown => _kb.HotkeyDown(_keys, _exclusiveModifiers);
			public override bool WasDown => _kb.HotkeyWasDown(_keys, _exclusiveModifiers);
			public override bool WasPressed => _kb.HotkeyPressed(_keys, _exclusiveModifiers);
			public override bool WasReleased => _kb.HotkeyReleased(_keys, _exclusiveModifiers);

			public HotkeyInputButton(Keyboard kb, Key[] keys, bool exclusiveModifiers)
			{
				_kb = kb;
				// The array is cloned so that later changes to the caller's array, or reuse of one
				// of the per-thread temp arrays, cannot alter the combination this button checks.
				_keys = (Key[])keys.Clone();
				_exclusiveModifiers = exclusiveModifiers;
			}

			/// <summary>
			/// Reports the keyboard's manager as its own, so code that asks the button for its
			/// InputManager gets the same instance the keys are read from.
			/// </summary>
			protected override InputManager GetInputManager() => _kb._im;
		}

		/// <summary>
		/// Takes the next pending typed character; per the TypedCharacterCount and PeekTypedChar
		/// docs, a dequeued character no longer counts as pending. What happens when nothing is
		/// queued is up to the subclass.
		/// </summary>
		public abstract char DequeueTypedChar();

		/// <summary>
		/// Returns the first typed character that has not been dequeued with
		/// <see cref="DequeueTypedChar"/> / not reset with <see cref="InputManager.ResetForNewFrame"/>.
		/// </summary>
		public abstract char PeekTypedChar();

		/// <summary>
		/// Returns the platform's typical Command / Ctrl key.
		/// </summary>
		public abstract ViKey GetPlatformCmdCtrlKey();

		/// <summary>
		/// IME control is left to the platform subclass; the IntRect is passed through as given and
		/// its use is not defined at this level.
		/// </summary>
		public abstract void EnableIME(IntRect textBoxRect);
		public abstract void DisableIME();
	}
}
