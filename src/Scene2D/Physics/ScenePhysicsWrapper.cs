/*
 * Scene component that ties a physics Body to its scene node in one of two modes. A body given to
 * the constructor is enabled and disabled with the component. A BodyCreator instead builds a new
 * body on each activation, and that body is removed from the root's physics world on deactivation.
 * While no body exists, pose and velocities live in stored fields and are handed to the next body
 * built, so they survive deactivation. After each fixed step the node takes the body's pose,
 * either at once or by interpolating in Update. The _updating flag keeps those writes from feeding
 * back into the body, while other moves of the node are pushed into the body.
 */
using Ixmeno.Developer.Editing;
using Ixmeno.Geometry;
using Ixmeno.Performance;
using Ixmeno.Physics2D.Dynamics;
using Ixmeno.Serialization;
using Ixmeno.Timing;
using System;
using System.Collections.Generic;

namespace Ixmeno.Scene2D.Physics
{
    public class ScenePhysicsWrapper : SceneComponent
    {
        /// <summary>
        /// Receives the wrapper and the stored pose. Stored velocities are applied to the returned
        /// body afterwards.
        /// </summary>
        public delegate Body BodyCreator(ScenePhysicsWrapper wrapper, Vector2 pos, Direction rot);

        /// <summary>
        /// Keys for the four body events in the inherited _events store. The add and remove
        /// accessors combine delegates with + and -.
        /// </summary>
        private static readonly SparseEventKey E_CREATING_BODY = new SparseEventKey();
        private static readonly SparseEventKey E_CREATED_BODY = new SparseEventKey();
        private static readonly SparseEventKey E_DESTROYING_BODY = new SparseEventKey();
        private static readonly SparseEventKey E_DESTROYED_BODY = new SparseEventKey();

        private readonly BodyCreator _createBody;
        /// <summary>
        /// True only while this component itself sets the node transform, so
        /// OnLocalTransformChanged can ignore that change.
        /// </summary>
        private bool _updating;

        public event EventHandler<EventArgs> CreatingBody
        {
            add { _events.Add(E_CREATING_BODY, value, (cur, h) => cur + h); }
            remove { _events.Remove(E_CREATING_BODY, value, (cur, h) => cur - h); }
        }

        public event EventHandler<EventArgs> CreatedBody
        {
            add { _events.Add(E_CREATED_BODY, value, (cur, h) => cur + h); }
            remove { _events.Remove(E_CREATED_BODY, value, (cur, h) => cur - h); }
        }

        public event EventHandler<EventArgs> DestroyingBody
        {
            add { _events.Add(E_DESTROYING_BODY, value, (cur, h) => cur + h); }
            remove { _events.Remove(E_DESTROYING_BODY, value, (cur, h) => cur - h); }
        }

        public event EventHandler<EventArgs> DestroyedBody
        {
            add { _events.Add(E_DESTROYED_BODY, value, (cur, h) => cur + h); }
            remove { _events.Remove(E_DESTROYED_BODY, value, (cur, h) => cur - h); }
        }

        public Body? Body { get; private set; }

        /// <summary>
        /// Shares the base UpdatingEnabled flag. FixedUpdate also reads it to decide whether to set
        /// the node pose immediately.
        /// </summary>
        public bool Interpolate
        {
            get => UpdatingEnabled;
            set => UpdatingEnabled = value;
        }

        /// <summary>
        /// Reads and writes the live body when one exists, otherwise the stored value used for the
        /// next created body. Setting it neither moves the node nor resets interpolation.
        /// </summary>
        public Vector2 Location
        {
            get
            {
                if (Body != null) return Body.Position;
                else return _storedLocation;
            }

            set
            {
                if (Body != null) Body.Position = value;
                else _storedLocation = value;
            }
        }

        public Direction Rotation
        {
            get
            {
                if (Body != null) return Body.Rotation;
                else return _storedRotation;
            }

            set
            {
                if (Body != null) Body.Rotation = value;
                else _storedRotation = value;
            }
        }

        /// <summary>
        /// Like Location, this falls back to a stored value that becomes the next created body's
        /// starting velocity.
        /// </summary>
        public Vector2 LinearVelocity
        {
            get
            {
                if (Body != null) return Body.LinearVelocity;
                else return _storedLinearVelocity;
            }

            set
            {
                if (Body != null) Body.LinearVelocity = value;
                else _storedLinearVelocity = value;
            }
        }

        public Angle AngularVelocity
        {
            get
            {
                if (Body != null) return Body.AngularVelocity;
                else return _storedAngularVelocity;
            }

            set
            {
                if (Body != null) Body.AngularVelocity = value;
                else _storedAngularVelocity = value;
            }
        }

        /// <summary>
        /// The infinite defaults mean no cap. FixedUpdate enforces the limits after each step.
        /// </summary>
        public float MaxAbsLinearVelocity { get; set; } = float.PositiveInfinity;

        public float MaxAbsAngularVelocity { get; set; } = float.PositiveInfinity;

        public new int UpdateBucket
        {
            get => base.UpdateBucket;
            set => base.UpdateBucket = value;
        }

        public new int FixedUpdateBucket
        {
            get => base.FixedUpdateBucket;
            set => base.FixedUpdateBucket = value;
        }

        /// <summary>
        /// Fixed-body mode. _createBody stays null, which is how activation, deactivation and
        /// cloning tell the two modes apart.
        /// </summary>
        public ScenePhysicsWrapper(Body body)
        {
            if (body == null) throw new ArgumentNullException(nameof(body));
            Interpolate = false;
            Body = body;
        }

        /// <summary>
        /// Creator mode. Body stays null until the component is activated.
        /// </summary>
        public ScenePhysicsWrapper(BodyCreator createBody)
        {
            if (createBody == null) throw new ArgumentNullException(nameof(createBody));
            Interpolate = false;
            _createBody = createBody;
        }

        /// <summary>
        /// The given pose becomes the interpolation start and the current pose the end. The next
        /// FixedUpdate shifts the end into the start, so this only affects frames before that step.
        /// </summary>
        public void SetInterpolatingFrom(Vector2 fromLoc, Direction fromRot)
        {
            _startLoc = fromLoc;
            _endLoc = Location;
            _startRot = fromRot;
            _endRot = Rotation;
        }

        /// <summary>
        /// Copies only the four interpolation endpoints, not the body or stored state.
        /// </summary>
        public void CopyInterpolationFrom(ScenePhysicsWrapper other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            _startLoc = other._startLoc;
            _endLoc = other._endLoc;
            _startRot = other._startRot;
            _endRot = other._endRot;
        }

        /// <summary>
        /// Rotates by the current rotation with no translation, so it suits directions and offsets,
        /// not points. TransformVectorFromWorld undoes it by rotating the opposite way.
        /// </summary>
        public Vector2 TransformVectorToWorld(Vector2 vector)
        {
            return vector.RotateAroundOrigin((float)Rotation);
        }

        public Vector2 TransformVectorFromWorld(Vector2 vector)
        {
            return vector.RotateAroundOrigin(-(float)Rotation);
        }

        public Direction TransformRotationToWorld(Direction rotation)
        {
            return rotation + Rotation;
        }

        public Direction TransformRotationFromWorld(Direction rotation)
        {
            return rotation - Rotation;
        }

        /// <summary>
        /// The immediate call syncs the body (or the stored pose) and both interpolation endpoints
        /// to the node's current transform.
        /// </summary>
        protected override void OnComponentAttached(SceneNode node)
        {
            Node.LocalTransformChanged += OnLocalTransformChanged;
            OnLocalTransformChanged(null, null);
        }

        protected override void OnComponentDetaching(SceneNode node)
        {
            Node.LocalTransformChanged -= OnLocalTransformChanged;
        }

        /// <summary>
        /// Creator mode raises CreatingBody, builds the body at the stored pose, restores the
        /// stored velocities, then raises CreatedBody with Body already set.
        /// </summary>
        protected override void OnComponentActivated()
        {
            //init body
            if (_createBody == null)
            {
                Body.Enabled = true;
            }
            else
            {
                _events.Get<EventHandler<EventArgs>>(E_CREATING_BODY)?.Invoke(this, EventArgs.Empty);
                Body = _createBody.Invoke(this, _storedLocation, _storedRotation);

                Body.LinearVelocity = _storedLinearVelocity;
                Body.AngularVelocity = _storedAngularVelocity;

                _events.Get<EventHandler<EventArgs>>(E_CREATED_BODY)?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// In creator mode the pose and velocities are saved before the body is removed, so the
        /// next activation rebuilds it where it stopped. DestroyedBody fires after Body is already
        /// null.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            if (_createBody == null)
            {
                Body.Enabled = false;
            }

            else
            {
                _events.Get<EventHandler<EventArgs>>(E_DESTROYING_BODY)?.Invoke(this, EventArgs.Empty);

                _storedLocation = Body.Position;
                _storedRotation = Body.Rotation;
                _storedLinearVelocity = Body.LinearVelocity;
                _storedAngularVelocity = Body.AngularVelocity;

                RootNode.PhysicsWorld.RemoveAsync(Body);

                Body = null;

                _events.Get<EventHandler<EventArgs>>(E_DESTROYED_BODY)?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs after the root's physics step: caps the body's velocities for the next step and
        /// moves the interpolation on, to end at the body's new pose. Without interpolation the
        /// node takes that pose at once.
        /// </summary>
        protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            // In creator mode this happens while the component is inactive.
            if (Body == null) return;

            // Example: a velocity of (6, 8) has speed 10. With a cap of 5 it is scaled by 0.5 to
            // (3, 4). An angular velocity of -7 with a cap of 3 becomes -3 through CopySign.
            float speed = MathF.Sqrt(Body.LinearVelocity.LengthSquared);
            if (speed > MaxAbsLinearVelocity)
                Body.LinearVelocity = Body.LinearVelocity * (MaxAbsLinearVelocity / speed);
            if (MathF.Abs(Body.AngularVelocity) > MaxAbsAngularVelocity)
                Body.AngularVelocity = MathF.CopySign(MaxAbsAngularVelocity, Body.AngularVelocity);

            // The previous end pose becomes the start, so Update interpolates from the last step's
            // pose to the new one.
            _startLoc = _endLoc;
            _startRot = _endRot;
            _endLoc = Body.Position;
            _endRot = Body.Rotation;

            if (!Interpolate)
            {
                // Raising _updating stops the node's change event from writing this pose back into
                // the body.
                _updating = true;
                Node.SetTransform(_endLoc, _endRot);
                _updating = false;
            }
        }

        /// <summary>
        /// Runs only while Interpolate is on: places the node between the last two fixed-step
        /// poses, as far as the root's fixed updater is into the next step.
        /// </summary>
        protected override void Update(SceneRoot root)
        {
            // At t 0 the node sits at the previous step's pose, at 1 at the latest, and at 0.5
            // halfway between.
            float t = root.FixedUpdater.TValue;
            _updating = true;
            Node.SetTransform(Vector2.Lerp(_startLoc, _endLoc, t), Direction.Lerp(_startRot, _endRot, t));
            _updating = false;
        }

        private void OnLocalTransformChanged(object? sender, EventArgs e)
        {
            // Ignores changes this component made itself in FixedUpdate or Update.
            if (_updating) return;

            // Any other change to the node's transform is pushed into the body, or into the stored
            // pose while none exists.
            if (Body != null)
            {
                Body.Position = Node.Location;
                Body.Rotation = Node.Rotation;
            }
            else
            {
                _storedLocation = Node.Location;
                _storedRotation = Node.Rotation;
            }

            //don't interpolate after transform
            _startLoc = Node.Location;
            // With start and end both at the new pose, Update holds the node still until the next
            // fixed step instead of interpolating from an old pose.
            _endLoc = Node.Location;
            _startRot = Node.Rotation;
            _endRot = Node.Rotation;
        }

        /// <summary>
        /// A creator-mode clone shares the delegate and builds its own body on activation. A
        /// fixed-mode clone gets a deep copy of the body. Stored and interpolation state are not
        /// copied; the clone takes its pose from its node when attached.
        /// </summary>
        protected override SceneComponent GetClone(IDictionary<object, object> clones)
        {
            if (_createBody != null) return new ScenePhysicsWrapper(_createBody)
                {
                    Interpolate = Interpolate,
                    MaxAbsLinearVelocity = MaxAbsLinearVelocity,
                    MaxAbsAngularVelocity = MaxAbsAngularVelocity
                };
            else return new ScenePhysicsWrapper(Body.DeepClone(null))
                {
                    Interpolate = Interpolate,
                    MaxAbsLinearVelocity = MaxAbsLinearVelocity,
                    MaxAbsAngularVelocity = MaxAbsAngularVelocity
                };
        }

        //used when the body is destroyed
        private Vector2 _storedLocation;
        private Direction _storedRotation;
        private Vector2 _storedLinearVelocity;
        private Angle _storedAngularVelocity;

        //used when interpolating transform
        private Vector2 _startLoc;
        private Vector2 _endLoc;
        private Direction _startRot;
        private Direction _endRot;
    }
}
