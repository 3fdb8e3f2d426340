namespace Ixmeno.Scene2D;

/// <summary>
/// A one-time callback of a scene root's update phase, given back the data it was queued with.
/// </summary>
public delegate void SceneUpdateCallback(SceneRoot root, object? customData);
