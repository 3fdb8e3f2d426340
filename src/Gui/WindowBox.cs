using Ixmeno.Geometry;
using Ixmeno.Graphics.Text;
using Ixmeno.Gui.Components.Input;
using Ixmeno.Serialization;

namespace Ixmeno.Gui;

/// <summary>
/// A window: a layout box with a title bar docked at its top, which holds the title and a close
/// button. Dragging the title bar moves the window, dragging its edges resizes it, and clicking
/// anywhere on it brings it to the front. The close button only raises its Clicked event; the
/// owner removes the window.
/// </summary>
[ReflectiveSerialization(Explicit = true)]
public class WindowBox : LayoutBox
{
    private static WindowBox p_default;

    /// <summary>
    /// The default window, built on first read from the layout box default.
    /// </summary>
    public static new WindowBox Default
    {
        get
        {
            if (p_default == null)
            {
                // Passing null skips copying; the layout box settings are copied explicitly.
                p_default = new WindowBox(null);
                p_default.CopySettingsFrom(LayoutBox.Default);
                p_default.Size = new Vector2(300, 200);

                p_default.TitleBox.CopySettingsFrom(LayoutBox.Default);
                p_default.TitleBox.DockMode = DockMode.Top;
                p_default.TitleBox.Height = 24;

                p_default.TitleLabel.CopySettingsFrom(Label.Default);
                p_default.TitleLabel.AnchorRect = AnchorPresets.Fill;
                p_default.TitleLabel.TextRenderer.HAlignment = HAlignment.Left;
                p_default.TitleLabel.TextRenderer.OversizeMode = OversizeMode.Ellipses;
                p_default.TitleLabel.TextRenderer.Padding = new Borders(6, 0, 6, 0);

                p_default.CloseButton.CopySettingsFrom(Button.Default);
                p_default.CloseButton.DockMode = DockMode.Right;
                p_default.CloseButton.Width = 24;
                p_default.CloseButton.Text = "X";

                // Enough room for the title bar and a little content.
                p_default.ResizeController.MinSize = new Vector2(80, 40);
            }
            return p_default;
        }
        set => p_default = value;
    }

    /// <summary>
    /// The title bar, docked at the top; its children come after the title.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public LayoutBox TitleBox { get; }

    /// <summary>
    /// Shows TitleText, filling the title bar.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public Label TitleLabel { get; }

    /// <summary>
    /// Docked at the right of the title bar.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public Button CloseButton { get; }

    /// <summary>
    /// Moves the window while the title bar is dragged.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetDragController DragController { get; }

    /// <summary>
    /// Resizes the window while an edge is dragged.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetResizeController ResizeController { get; }

    /// <summary>
    /// Brings the window to the front when it is clicked.
    /// </summary>
    [Serialize(Optional = true, ReadContentOnly = true)]
    public WidgetRaiseController RaiseController { get; }

    /// <summary>
    /// The title; an alias for the text of TitleLabel.
    /// </summary>
    [Serialize(Optional = true)]
    public string TitleText
    {
        get => TitleLabel.Text;
        set => TitleLabel.Text = value;
    }

    public WindowBox(WindowBox copySettingsFrom) : base(null)
    {
        TitleBox = new LayoutBox(null);
        DockedChildren.Add(TitleBox);
        TitleLabel = new Label(null);
        TitleBox.AddChild(TitleLabel);
        CloseButton = new Button(null);
        TitleBox.DockedChildren.Add(CloseButton);

        // First in the title bar's list, so it gets the mouse after the close button and the other
        // parts of the title bar, and a press they took does not start a drag.
        DragController = new WidgetDragController(this);
        TitleBox.Components.Insert(0, DragController);
        RaiseController = new WidgetRaiseController();
        Components.Add(RaiseController);
        // Last in the window's list, so it gets the mouse first and the edges win over the children.
        ResizeController = new WidgetResizeController();
        Components.Add(ResizeController);

        if (copySettingsFrom != null)
        {
            CopySettingsFrom(copySettingsFrom);
        }
    }

    public WindowBox() : this(Default)
    {
    }

    public void CopySettingsFrom(WindowBox other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        DoCopySettingsFrom<WindowBox>(base.CopySettingsFrom<Widget, Widget>, other, () =>
        {
            TitleBox.CopySettingsFrom(other.TitleBox);
            TitleLabel.CopySettingsFrom(other.TitleLabel);
            CloseButton.CopySettingsFrom(other.CloseButton);
            DragController.CopySettingsFrom(other.DragController);
            ResizeController.CopySettingsFrom(other.ResizeController);
            RaiseController.CopySettingsFrom(other.RaiseController);
        });
    }
}
