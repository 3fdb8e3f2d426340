// Stand-in for the world type of a 2D physics engine, which is not available here. Only the
// members the engine calls exist: Step moves each enabled body by its velocities (explicit Euler),
// and RemoveAsync takes a body out at the start of the next step.
using System.Collections.Concurrent;

namespace Ixmeno.Physics2D.Dynamics;

/// <summary>
/// The bodies that are simulated together.
/// </summary>
public class World
{
    private readonly List<Body> _bodies = new();
    private readonly ConcurrentQueue<Body> _toRemove = new();

    internal void Add(Body body) => _bodies.Add(body);

    /// <summary>
    /// Queues the body's removal, which happens when the next step starts.
    /// </summary>
    public void RemoveAsync(Body body)
    {
        ArgumentNullException.ThrowIfNull(body);
        _toRemove.Enqueue(body);
    }

    /// <summary>
    /// Advances the world by dt seconds.
    /// </summary>
    public void Step(float dt)
    {
        while (_toRemove.TryDequeue(out Body? body))
            _bodies.Remove(body);

        foreach (Body body in _bodies)
        {
            if (body.Enabled)
            {
                body.Position += body.LinearVelocity * dt;
                body.Rotation += (float)body.AngularVelocity * dt;
            }
        }
    }
}
