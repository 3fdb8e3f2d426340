/*
 * Drives editor windows that EditorFactory builds for sample objects through a QuickHarness, then
 * checks the edited objects. Thing covers explicitly editable members, ranges, lists, enums,
 * flags, a nullable polymorphic member, read-only and throwing properties and an invokable method.
 * Values covers struct fields, and ParticleSystemDef covers a list whose element type is picked
 * from a menu. Open, Find and InRow locate widgets by their label or button text, so changing
 * those texts breaks the tests.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Gui;
using Ixmeno.Input;
using Ixmeno.Gui.Quick;
using Ixmeno.Timing;
using Ixmeno.Particles;
using Ixmeno.Particles.Updaters;
using Xunit;

namespace Ixmeno.Tests.Quick;

[Collection("App")]
public class EditorTests
{
	public abstract class Shape { }
	public class Square : Shape { public float Side = 1; }
	public class Round : Shape { public float Radius = 2; }

	/// <summary>
	/// With Explicit set, only members marked Editable get rows, which is why Poked has none.
	/// </summary>
	[ReflectiveEditing(Explicit = true)]
	public class Thing
	{
		[Editable] public bool On;
		/// <summary>
		/// Each slider step moves by 1, so one increment takes 5 to 6.
		/// </summary>
		[Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)] public float Level = 5;
		/// <summary>
		/// The range clamps typed input: entering 20 stores 10, and Twice then shows 20.
		/// </summary>
		[Editable, Ranged(0, 10)] public int Count = 3;
		[Editable] public List<int> Numbers = new() { 1, 2 };
		[Editable] public DayOfWeek Day;
		[Editable] public FileAttributes Attrs;
		[Editable(Polymorphic = true, Nullable = true)] public Shape? Shape;
		[Editable] public int Twice => Count * 2;
		/// <summary>
		/// The editor shows the getter's exception message, "no value", as the row's label.
		/// </summary>
		[Editable] public int Broken => throw new InvalidOperationException("no value");
		public int Poked;
		[Invokable(Name = "Poke")] public void Poke() => Poked++;
	}

	/// <summary>
	/// The editor window of the object, shown in the harness's root.
	/// </summary>
	private static WindowBox Open(QuickHarness h, object obj)
	{
		// 500x900 fits inside the harness's 800x1000 root, so every row is on screen to be
		// clicked.
		var window = new EditorFactory().CreateEditorWindow(obj);
		window.Size = new(500, 900);
		h.Root.AddChild(window);
		h.Frame();
		return window;
	}

	private static T Find<T>(Widget window, string? text = null) where T : Widget
		=> QuickHarness.All(window).OfType<T>().First(w => text == null || (w as Button)?.Text == text || (w as Label)?.Text == text);

	/// <summary>
	/// The widget in the row after the label.
	/// </summary>
	private static T InRow<T>(Widget window, string label) where T : Widget
		=> Find<T>(QuickHarness.All(window).OfType<LayoutBox>().First(b => b.DockedChildren.OfType<Label>().Any(l => l.Text == label)).Children[0]);

	[Fact]
	public void MembersAreEditedThroughTheirFieldsAndInvokablesRun()
	{
		using var h = new QuickHarness();
		var thing = new Thing();
		var window = Open(h, thing);
		Assert.DoesNotContain(QuickHarness.All(window).OfType<Label>(), l => l.Text == "Poked");

		h.Click(InRow<ToggleButton>(window, "On"));
		h.Click(InRow<ScrollBar>(window, "Level").IncrementButton);
		h.Click(Find<Button>(window, "Poke"));
		var count = InRow<TextEditField>(window, "Count");
		h.Click(count);
		count.Text = "20";
		// Clicking the root takes focus from the field, which commits "20".
		h.Click(h.Root.RootWidget);
		var day = InRow<MenuCategory>(window, "Day");
		h.Click(day);
		h.Click(Find<MenuToggleItem>(day.MenuBox, "Friday"));
		var attrs = InRow<MenuCategory>(window, "Attrs");
		h.Click(attrs);
		h.Click(Find<MenuToggleItem>(attrs.MenuBox, "Hidden"));
		// The menu closes after each toggle, so it is opened again before System is added to
		// Hidden.
		h.Click(attrs);
		h.Click(Find<MenuToggleItem>(attrs.MenuBox, "System"));

		var twice = InRow<TextEditField>(window, "Twice");
		// Twice is read-only, so its field does not take input.
		Assert.False(twice.IsInputActive);
		Assert.Equal("20", twice.Text);
		Assert.Equal("no value", InRow<Label>(window, "Broken").Text);
		Assert.True(thing.On);
		Assert.Equal(6, thing.Level);
		Assert.Equal(1, thing.Poked);
		Assert.Equal(10, thing.Count);
		Assert.Equal(DayOfWeek.Friday, thing.Day);
		Assert.Equal(FileAttributes.Hidden | FileAttributes.System, thing.Attrs);
	}

	[Fact]
	public void ListsExpandAddAndRemoveAndPolymorphicMembersChooseTheirTypeFromTheRowMenu()
	{
		using var h = new QuickHarness();
		var thing = new Thing();
		var window = Open(h, thing);
		h.Click(Find<Button>(window, "+ Numbers (List`1)"));
		h.Frame();
		h.Click(Find<Button>(window, "Add"));
		// Add appends the default int, 0.
		Assert.Equal([1, 2, 0], thing.Numbers);
		// A row with a context menu says so in a tooltip once the mouse has rested on it.
		var tip = Find<QuickScrollBox>(window).ToolTipLabel;
		h.Input.Mouse = InRow<TextEditField>(window, "[0]").ScreenRect.Center;
		h.Frame();
		// Moves the clock on a second so the tooltip's hover delay has passed.
		App.Clock.SetTime(App.Clock.Time + Time.FromSeconds(1));
		h.Frame();
		Assert.True(tip.IsActive);
		Assert.Equal("Right-click for options.", tip.Text);
		h.Click(InRow<TextEditField>(window, "[0]"), InputButtonID.MouseRight);
		h.Click(h.MenuItem("Remove"));
		// Removing row [0] drops the 1, leaving [2, 0].
		Assert.Equal([2, 0], thing.Numbers);
		h.Frame();

		h.Click(InRow<Label>(window, "Shape"), InputButtonID.MouseRight);
		h.Click(h.MenuItem("Square"));
		Assert.IsType<Square>(thing.Shape);
		h.Frame();
		// Once a Square is chosen, the row becomes an expandable button named after the type, and
		// its menu offers null.
		h.Click(Find<Button>(window, "+ Shape (Square)"), InputButtonID.MouseRight);
		h.Click(h.MenuItem("null"));
		Assert.Null(thing.Shape);
	}

	public class Values
	{
		public Color Tint = Color.Black;
		public Angle Turn;
		public IntRect Box;
		public Range<float> Span;
		public IntVector2 Cell;
	}

	[Fact]
	public void EditableStructsDrawTheirOwnEditorsAndTheEditedCopyIsStored()
	{
		using var h = new QuickHarness();
		var values = new Values();
		var window = Open(h, values);
		// Each text is typed into the row's first field, then committed by clicking away: Turn
		// takes 90 degrees, π/2 radians; Box.X becomes 7; Span.Min 0.5; Cell (4, 0).
		foreach (var (row, text) in new[] { ("Turn", "90"), ("Box", "7"), ("Span", "0.5"), ("Cell", "4") })
		{
			var field = InRow<TextEditField>(window, row);
			h.Click(field);
			field.Text = text;
			h.Click(h.Root.RootWidget);
		}
		h.Click(InRow<TextEditField>(window, "Tint"), InputButtonID.MouseRight);
		// Switches Tint to sliders; one increment moves red from Color.Black's to 0.1.
		h.Click(h.MenuItem("Sliders"));
		h.Frame();
		h.Click(InRow<ScrollBar>(window, "Tint").IncrementButton);

		Assert.Equal(MathF.PI / 2, (float)values.Turn, 5);
		Assert.Equal(7, values.Box.X);
		Assert.Equal(0.5f, values.Span.Min);
		Assert.Equal(new IntVector2(4, 0), values.Cell);
		Assert.Equal(0.1f, values.Tint.R, 5);
	}

	[Fact]
	public void ElementTypesAreChosenFromAMenuAndAnOperatorExpandsIntoItsValueAndMembers()
	{
		using var h = new QuickHarness();
		var def = new ParticleSystemDef();
		def.Updaters.Add(new ParticleOperatorConst());
		var window = Open(h, def);
		h.Click(Find<Button>(window, "+ Updaters (List`1)"));
		h.Frame();
		var add = Find<MenuCategory>(window, "Add");
		h.Click(add);
		// Adds a second ParticleOperatorConst after the one put in above.
		h.Click(Find<MenuItem>(add.MenuBox, "ParticleOperatorConst"));
		Assert.Equal(2, def.Updaters.Count);
		h.Frame();
		h.Click(Find<Button>(window, "+ [0] (ParticleOperatorConst)"));
		h.Frame();

		var labels = QuickHarness.All(window).OfType<Label>().Select(l => l.Text).ToList();
		// Only element [0] is expanded, so its input A is listed once.
		Assert.Equal(1, labels.Count(l => l == "A (In)"));
		Assert.Contains("Type", labels);
		Assert.Contains("Result (Out)", labels);
		Assert.Contains("Operator", labels);
	}
}
