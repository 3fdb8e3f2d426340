using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

/// <summary>
/// A one-time callback of a scene root's draw phase, given back the data it was queued with.
/// </summary>
public delegate void SceneDrawCallback(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect, object? customData);
