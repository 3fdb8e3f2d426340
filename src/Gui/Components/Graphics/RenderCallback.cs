using Ixmeno.Geometry;
using Ixmeno.Graphics;

namespace Ixmeno.Gui.Components.Graphics;

/// <summary>
/// Draws custom content for a widget: the area in pixels and in UI units, and the colour scale of
/// the render tree above it.
/// </summary>
public delegate void RenderCallback(GraphicsManager gfx, IntRect pixelRect, Rect uiRect, Color vertexColorScale);
