// Stand-in for the body type of a 2D physics engine, which is not available here. Only the members
// the engine calls exist: a body is a pose with linear and angular velocity that its World moves
// on each step. There is no mass, shape, force or collision response.
using Ixmeno.Geometry;

namespace Ixmeno.Physics2D.Dynamics;

/// <summary>
/// A moving body of a physics world.
/// </summary>
public class Body
{
    private readonly World? _world;

    /// <summary>
    /// Creates a body and adds it to world, unless world is null.
    /// </summary>
    public Body(World? world)
    {
        _world = world;
        world?.Add(this);
    }

    public Vector2 Position { get; set; }

    public Direction Rotation { get; set; }

    /// <summary>
    /// World units per second.
    /// </summary>
    public Vector2 LinearVelocity { get; set; }

    /// <summary>
    /// Radians per second, positive counter-clockwise.
    /// </summary>
    public Angle AngularVelocity { get; set; }

    /// <summary>
    /// A disabled body keeps its pose and velocities but is not moved by its world.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Copies the pose, velocities and Enabled into a new body of world, or of this body's world
    /// when world is null.
    /// </summary>
    public Body DeepClone(World? world)
    {
        return new Body(world ?? _world)
        {
            Position = Position,
            Rotation = Rotation,
            LinearVelocity = LinearVelocity,
            AngularVelocity = AngularVelocity,
            Enabled = Enabled,
        };
    }
}
