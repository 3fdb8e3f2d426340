/*
 * Scrollable console that shows log entries as coloured labels, with a single-line entry field
 * whose text is passed to the onSubmit callback. Submitted lines go into a linked-list history
 * capped at MaxCommandHistory. The Up and Down keys and a drop-down menu move through that history
 * via _curCommand, which points to the entry on show or is null for a fresh line. Key handling
 * runs after each frame's input and only while the console is active. The view follows new output
 * only when it is already scrolled to the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmeno.Async;
using Ixmeno.Gui;
using Ixmeno.Gui.Components;
using Ixmeno.Gui.Components.DataBinding;
using Ixmeno.Gui.Quick;
using Ixmeno.Gui.Quick.Components;
using Ixmeno.Gui.Quick.WidgetModifiers;
using Ixmeno.Input;
using Ixmeno.Logging;

namespace Ixmeno.Developer
{
	public class ScriptConsole : ScrollBox
	{
		private readonly Action<string> _onSubmit;
		private readonly TextEditField _scriptEntryField;
		private readonly Button _submitBtn;
		/// <summary>
		/// Null means no history entry is being browsed, so Up starts from the newest one.
		/// </summary>
		private LinkedListNode<string>? _curCommand = null;

		public int MaxCommandHistory
		{
			get => p_maxCommandHistory;
			set
			{
				// Zero or negative limits are rejected; lowering the limit drops the oldest
				// entries at once.
				if (value <= 0) throw new ArgumentOutOfRangeException(nameof(value));
				p_maxCommandHistory = value;
				ExpireCommandHistory();
			}
		}
		private readonly LinkedList<string> _commandHistory = new LinkedList<string>();
		private int p_maxCommandHistory = 100;

		public ScriptConsole(IDataSource<LogEntry> logDataSource, Action<string> onSubmit)
		{
			if (logDataSource == null) throw new ArgumentNullException(nameof(logDataSource));
			if (onSubmit == null) throw new ArgumentNullException(nameof(onSubmit));

			this._onSubmit = onSubmit;

			this.NineSlice.CenterSprite.VertexColor = new Graphics.Color(0, 0, 0, 0.8f);
			this.Children.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			this.Children.BorderPadding = new Borders(2);
			this.ScrollBarController.ShowVertical = ScrollBarShowMode.Always;
			this.ScrollBarController.ShowHorizontal = ScrollBarShowMode.Never;
			this.HorizontalScrollBar.SelfActive = false;

			// Any of these can shift the bottom of the content, so each one asks to re-pin the
			// view to the end.
			this.Children.ChildAdded += (a, b) => KeepScrolledToEnd();
			this.LocalRectSizeChanged += (a, b) => KeepScrolledToEnd();
			this.Activated += (a, b) => KeepScrolledToEnd();

			// Children are built from the log data source, one label per entry, by
			// CreateLabelForLogEntry.
			this.Children.BindToData(logDataSource, CreateLabelForLogEntry);

			// Create bottom bar
			var bottomBar = new LayoutBox();
			bottomBar.Height = 24;
			bottomBar.DockMode = DockMode.Bottom;
			bottomBar.NineSlice.Flags = NineSliceFlags.None;
			this.DockedChildren.Insert(0, bottomBar);

			// Create script entry field
			_scriptEntryField = new TextEditField(TextEditField.Style.SingleLine);
			_scriptEntryField.AnchorRect = AnchorPresets.Fill;
			bottomBar.AddChild(_scriptEntryField);

			// Create script submit button
			_submitBtn = new Button();
			_submitBtn.Text = "Submit";
			_submitBtn.DockMode = DockMode.Right;
			_submitBtn.Width = 80;
			bottomBar.DockedChildren.Add(_submitBtn);
			_submitBtn.Clicked += this.OnSubmit;

			// Create history context menu
			var historyMenu = new ContextMenu();
			var historyComp = new QuickWidgetManager(this.OnHistoryGui, historyMenu);
			historyMenu.Components.Add(historyComp);

			// Create history button
			var historyBtn = new Button();
			historyBtn.Text = "↓";
			historyBtn.Width = 20;
			historyBtn.DockMode = DockMode.Left;
			bottomBar.DockedChildren.Add(historyBtn);
			historyBtn.Clicked += (a, b) =>
			{
				historyMenu.ShowNear(this.Root, historyBtn.ScreenRect, Corner.BottomLeft, Corner.TopLeft);
			};

			this.AfterFrameInput += this.HandleInput;
			this.Activated += OnActivated;
		}

		public void ClearCommandHistory()
		{
			_commandHistory.Clear();
			_curCommand = null;
		}

		private void OnActivated(object? sender, EventArgs e)
		{
			_scriptEntryField.FocusController.RequestFocus();
		}

		private void HandleInput(object? sender, EventArgs e)
		{
			if (!this.IsActive)
				return;

			// Submit is only clickable when the field has text.
			_submitBtn.SelfInputActive = _scriptEntryField.Text.Length > 0;

			// Go through command history
			if (_scriptEntryField.FocusController.IsFocused)
			{
				if (App.Keyboard.HotkeyPressed(Key.ViEnter))
				{
					// Enter submits, and the arrow checks below still run in the same frame.
					this.OnSubmit(null, EventArgs.Empty);
				}
				if (App.Keyboard.HotkeyPressed(Key.ViUpArrow))
				{
					// Up from a fresh line shows the newest entry, and from an entry it moves one
					// older; at the oldest nothing changes. E.g. history [a, b, c]: Up shows c,
					// then b, then a, then stays on a.
					var nextCommand = _curCommand == null ? _commandHistory.Last : _curCommand.Previous;
					if (nextCommand != null)
					{
						_curCommand = nextCommand;
						_scriptEntryField.Text = _curCommand.Value;
						_scriptEntryField.TextSelection.PutCaretAtEndOfText();
					}
				}
				else if (App.Keyboard.HotkeyPressed(Key.ViDownArrow))
				{
					// Down moves one newer; past the newest, or with nothing selected, it clears
					// the field and returns to a fresh line.
					_curCommand = _curCommand?.Next;
					_scriptEntryField.Text = _curCommand?.Value ?? "";
					_scriptEntryField.TextSelection.PutCaretAtEndOfText();
				}
			}
		}
		private void OnHistoryGui(QuickGui gui)
		{
			if (_commandHistory.Count > 0)
			{
				// Show in reverse order (most recent first)
				for (var node = _commandHistory.Last; node != null; node = node.Previous)
				{
					var cmd = node.Value;
					if (gui.MenuItem(cmd))
					{
						_scriptEntryField.Text = cmd;
						// Choosing a menu item also sets _curCommand, so the arrow keys carry on
						// from that entry.
						_curCommand = node;
						_scriptEntryField.FocusController.RequestFocus();
						_scriptEntryField.TextSelection.PutCaretAtEndOfText();
					}
				}
			}
			else
			{
				gui.Label("No command history.", QuickWidgetModifiers.AutoWidth);
			}
		}

		private void OnSubmit(object? sender, EventArgs e)
		{
			var text = _scriptEntryField.Text;
			if (text.Length > 0)
			{
				// Store in command history
				if (text != _commandHistory.Last?.Value)
				{
					_commandHistory.AddLast(text);
					this.ExpireCommandHistory();
				}
				_curCommand = null;

				// Submit text
				_onSubmit(text);
				_scriptEntryField.Text = "";
			}
		}

		private void ExpireCommandHistory()
		{
			// Remove excess entries
			while (_commandHistory.Count > this.MaxCommandHistory)
			{
				// If the browsed entry is the one being dropped, browsing resets so _curCommand
				// never points to a removed node.
				if (_curCommand == _commandHistory.First)
				{
					_curCommand = null;
				}
				_commandHistory.RemoveFirst();
			}
		}

		private static Widget CreateLabelForLogEntry(LogEntry logEntry)
		{
			Label label = new Label();
			// Trailing whitespace such as a final newline is trimmed so the wrapped label has no
			// blank line at the end.
			label.Text = logEntry.Text.TrimEnd();
			label.TextRenderer.OversizeMode = Graphics.Text.OversizeMode.Wrap;
			label.TextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
			label.TextRenderer.VAlignment = Graphics.Text.VAlignment.Top;
			label.TextRenderer.Color = GetLogLabelColor(logEntry.LogType);
			label.AutoSize.AutoHeightMode = AutoSizeMode.Enable;

			return label;
		}

		private static Graphics.Color GetLogLabelColor(LogTypes logType)
		{
			switch (logType)
			{
				case LogTypes.ScriptInput:
					return Graphics.Color.Gray;
				case LogTypes.ScriptOutput:
					return Graphics.Color.Green;
				case LogTypes.Error:
				case LogTypes.ScriptOutputError:
					return Graphics.Color.Red;
				default:
					return Graphics.Color.White;
			}
		}

		/// <summary>
		/// Being async void, callers do not wait; the scroll happens after the next
		/// ScrollBarsRefreshed event.
		/// </summary>
		private async void KeepScrolledToEnd()
		{
			if (!this.IsActive) return;
			// If the view was scrolled up away from the end, it is left where it is.
			if (this.VerticalScrollBar.Value < this.VerticalScrollBar.MaxValue)
				return;

			// Wait for scrollbar max value to be properly recalculated
			await Until.Event<EventArgs>(eh => { this.ScrollBarController.ScrollBarsRefreshed += eh; }, eh => { this.ScrollBarController.ScrollBarsRefreshed -= eh; });

			this.VerticalScrollBar.Value = this.VerticalScrollBar.MaxValue;
		}
	}
}
