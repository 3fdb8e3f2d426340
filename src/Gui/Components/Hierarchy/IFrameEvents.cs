namespace Ixmeno.Gui.Components.Hierarchy;

/// <summary>
/// Events raised once per frame around the draw and input passes. Each node raises its plain event
/// first and then the Descendants one, which its children relay.
/// </summary>
public interface IFrameEvents
{
    event EventHandler<EventArgs> BeforeFrameDraw;
    event EventHandler<EventArgs> BeforeFrameDrawDescendants;
    event EventHandler<EventArgs> AfterFrameDraw;
    event EventHandler<EventArgs> AfterFrameDrawDescendants;
    event EventHandler<EventArgs> BeforeFrameInput;
    event EventHandler<EventArgs> BeforeFrameInputDescendants;
    event EventHandler<EventArgs> AfterFrameInput;
    event EventHandler<EventArgs> AfterFrameInputDescendants;
}
