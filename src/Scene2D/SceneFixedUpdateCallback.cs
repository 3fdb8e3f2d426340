using Ixmeno.Timing;

namespace Ixmeno.Scene2D;

/// <summary>
/// A one-time callback of a scene root's fixed update phase, given back the data it was queued
/// with.
/// </summary>
public delegate void SceneFixedUpdateCallback(FixedUpdater fixedUpdater, SceneRoot root, object? customData);
