namespace Ixmeno.Scene2D.Networking;

/// <summary>
/// Selects the fields of a <see cref="TransformState"/> that a <see cref="SceneTransformNetworker"/>
/// sends and applies.
/// </summary>
[Flags]
public enum TransformPersistFlags
{
    Location = 1,
    Rotation = 2,
    Scale = 4,
    Default = Location | Rotation | Scale,
}
