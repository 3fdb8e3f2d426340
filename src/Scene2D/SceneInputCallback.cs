using Ixmeno.Geometry;

namespace Ixmeno.Scene2D;

/// <summary>
/// A one-time callback of a scene root's input phase, given back the data it was queued with.
/// </summary>
public delegate void SceneInputCallback(Vector2 worldMouseLoc, SceneRoot root, object? customData);
