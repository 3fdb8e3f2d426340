/*
 * Exercises the 2D scene graph: step and draw order, transform composition, collision events,
 * physics bodies driving nodes, cloning with shared references, particle emission, viewport
 * drawing and mouse mapping, and transform replication over loopback. Small components defined
 * here record what the scene calls on them. Each test drives a SceneRoot with explicit Update or
 * Draw calls and time steps, then checks what was recorded. The App collection keeps these tests
 * from running in parallel with other tests in that collection, several of which use the shared
 * App.Graphics and App.Input.
 */
using Ixmeno.Geometry;
using Ixmeno.Input;
using Ixmeno.Network;
using Ixmeno.Numerics;
using Ixmeno.Particles;
using Ixmeno.Particles.Updaters;
using Ixmeno.Physics2D.Dynamics;
using Ixmeno.Scene2D;
using Ixmeno.Scene2D.Collision;
using Ixmeno.Scene2D.Networking;
using Ixmeno.Scene2D.Particles;
using Ixmeno.Scene2D.Physics;
using Ixmeno.Timing;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Ixmeno.Tests.Scene;

[Collection("App")]
public class SceneTests
{
	/// <summary>
	/// Logs its steps; bounded when given bounds.
	/// </summary>
	class Probe : SceneComponent
	{
		protected readonly List<string> Log;
		protected readonly string Name;

		public Probe(List<string> log, string name, int bucket)
		{
			Log = log;
			Name = name;
			// One bucket number sets all three orders (draw, update and fixed update), so a lower
			// bucket runs its step earlier in each pass.
			RenderBucket = UpdateBucket = FixedUpdateBucket = bucket;
		}

		/// <summary>
		/// The callback runs once, before the next scene update: "once" is logged after the fixed
		/// steps and before the update entries, and never again on the later update.
		/// </summary>
		public void Once(string text) => AddOneTimePreSceneUpdateCallback(_ => Log.Add(text));
		protected override void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect) => Log.Add(Name);
		protected override void Update(SceneRoot root) => Log.Add("update " + Name);
		protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root) => Log.Add("fixed " + Name);
	}

	/// <summary>
	/// Always in bucket 0 and reports a fixed world rectangle, so the camera's view decides whether
	/// Draw is called for it.
	/// </summary>
	sealed class BoundedProbe(List<string> log, string name, Rect bounds) : Probe(log, name, 0)
	{
		protected override Rect? GetRenderBounds(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect) => bounds;
	}

	[Fact]
	public void RootRunsStepsByBucketOnceCallbacksOnceAndDrawsWhatTheCameraSees()
	{
		var log = new List<string>();
		var root = new SceneRoot();
		// With a 0.25 interval, Update(0.5) runs two fixed steps and Update(0.1) runs none, so
		// each probe's fixed entry appears exactly twice.
		root.FixedUpdater.Interval = 0.25;
		// Added before early but given a higher bucket, so order among nodes follows the bucket,
		// not insertion.
		var late = new Probe(log, "late", 2);
		var early = new Probe(log, "early", 1);
		root.InstantiateChild().Components.Add(late);
		SceneNode earlyNode = root.InstantiateChild();
		earlyNode.Components.Add(early);
		root.InstantiateChild().Components.Add(new BoundedProbe(log, "seen", new Rect(-1, -1, 2, 2)));
		root.InstantiateChild().Components.Add(new BoundedProbe(log, "culled", new Rect(100, 100, 2, 2)));
		// The camera sees a 20 by 20 area, which holds the seen rectangle around the origin but
		// not the culled one at (100, 100).
		var camera = new SceneCamera(new Vector2(20, 20));
		var viewport = new SceneViewport(root, camera);

		late.Once("once");
		root.Update(0.5);
		root.Update(0.1);
		root.Draw(viewport, camera);
		// The filter drops the bounded probes' update and fixed entries, which end in their names,
		// leaving only their draw entries; seen (bucket 0) draws before early and late, and culled
		// never draws.
		Assert.Equal(new[] { "fixed early", "fixed late", "fixed early", "fixed late", "once", "update early", "update late", "update early", "update late", "seen", "early", "late" },
			log.Where(s => !s.EndsWith(" seen") && !s.EndsWith(" culled")));

		log.Clear();
		// Deactivating the node removes early from both update and draw, while late and seen go on
		// as before.
		earlyNode.SelfActive = false;
		root.Update(0.1);
		root.Draw(viewport, camera);
		Assert.Equal(new[] { "update late", "seen", "late" }, log.Where(s => !s.EndsWith(" seen") && !s.EndsWith(" culled")));
	}

	[Fact]
	public void ChildTransformsComposeWithTheParentsAndInvertBack()
	{
		// The parent is moved, rotated and scaled, so the composition covers all three parts.
		var parent = new SceneNode { Location = new Vector2(10, 5), Rotation = Direction.FromDegrees(90), Scale = new Vector2(2, 2) };
		SceneNode child = parent.InstantiateChild("child", new Vector2(3, 1), Direction.FromDegrees(30));
		child.Scale = new Vector2(3, 1);
		var point = new Vector2(1, -2);

		Vector2 world = child.TransformPointToWorld(point);
		// Applying the child's local transform and then the parent's world transform must give the
		// same point as the child's own world transform.
		Vector2 expected = parent.TransformPointToWorld(child.LocalTransform.TransformPoint(point));
		Assert.Equal(expected.X, world.X, 4);
		Assert.Equal(expected.Y, world.Y, 4);
		Vector2 back = child.TransformPointFromWorld(world);
		Assert.Equal(point.X, back.X, 4);
		Assert.Equal(point.Y, back.Y, 4);
		// World scale multiplies per axis: parent (2, 2) times child (3, 1) gives (6, 2).
		Assert.Equal(new Vector2(6, 2), child.WorldScale);
		// A unit scale in the child's space, expressed in the parent's space, is the child's own
		// scale (3, 1).
		Assert.Equal(new Vector2(3, 1), parent.TransformScaleFrom(new Vector2(1, 1), child));
	}

	[Fact]
	public void MovingColliderEntersContinuesAndLeavesOnlyMaskedLayers()
	{
		var root = new SceneRoot();
		SceneNode mover = root.InstantiateChild("mover");
		// The mask clears bit 3, so the layer 3 collidee, placed at the same spot as target, is
		// never reported.
		var collider = new SceneCollider { Shape = new RotRect(-2, -2, 4, 4), CollisionMask = ~(1u << 3) };
		mover.Components.Add(collider);
		mover.Components.Add(new SceneCollidee());
		root.InstantiateChild("target", new Vector2(10, 0)).Components.Add(new SceneCollidee());
		root.InstantiateChild("other layer", new Vector2(10, 0)).Components.Add(new SceneCollidee { CollisionLayer = 3 });
		var events = new List<string>();
		collider.CollisionEntered += (_, e) => events.Add("entered " + e.Collidee.Node!.Name);
		collider.CollisionContinued += (_, e) => events.Add("continued " + e.Collidee.Node!.Name);
		collider.CollisionLeft += (_, e) => events.Add("left " + e.Collidee.Node!.Name);

		// At x = 0 the 4 by 4 shape is far from target at x = 10; at 10 it overlaps (entered), at
		// 10.5 it still overlaps (continued), and back at 0 it no longer does (left).
		foreach (float x in new[] { 0f, 10, 10.5f, 0 })
		{
			mover.X = x;
			root.Update(1 / 60.0);
		}

		Assert.Equal(new[] { "entered target", "continued target", "left target" }, events);
	}

	[Fact]
	public void PhysicsBodyMovesItsNodeAndItsClonesCappedAndInterpolatedBetweenFixedSteps()
	{
		var root = new SceneRoot();
		root.FixedUpdater.Interval = 0.25;
		SceneNode node = root.InstantiateChild("body", new Vector2(5, 0));
		// Velocity 8 is above the wrapper's cap of 4.
		var body = new Body(root.PhysicsWorld) { LinearVelocity = new Vector2(8, 0) };
		var wrapper = new ScenePhysicsWrapper(body) { MaxAbsLinearVelocity = 4 };
		node.Components.Add(wrapper);
		SceneNode copy = root.InstantiateChild(node, new Vector2(0, 3), default);

		// One fixed step of 0.25 moves the body by 8 × 0.25 = 2, from x 5 to 7, with the velocity
		// capped to 4 only afterwards; the copy placed at (0, 3) moves the same 2.
		root.Update(0.25);
		Assert.Equal(new Vector2(7, 0), node.Location);
		Assert.Equal(new Vector2(2, 3), copy.Location);
		Assert.Equal(new Vector2(4, 0), body.LinearVelocity);

		wrapper.Interpolate = true;
		// Half an interval runs no fixed step, so the interpolated node sits halfway between the
		// last two body positions, 5 and 7, giving 6.
		root.Update(0.125);
		Assert.Equal(new Vector2(6, 0), node.Location);
		// The accumulated 0.3125 runs one fixed step at the capped speed, 4 × 0.25 = 1, taking the
		// body to 8; the 0.0625 left over is a quarter interval, so the node sits a quarter of the
		// way from 7 to 8.
		root.Update(0.1875);
		Assert.Equal(new Vector2(7.25f, 0), node.Location);
		Assert.Equal(new Vector2(8, 0), body.Position);
	}

	/// <summary>
	/// Clones what it links to through the clone map, adding its copy there first when asked.
	/// </summary>
	sealed class Linker(bool addsItselfFirst) : SceneComponent
	{
		public object? Link;

		/// <summary>
		/// Passing the same map on lets references that lead back to an object already in it
		/// resolve to its existing copy, as the test below checks.
		/// </summary>
		protected override SceneComponent GetClone(IDictionary<object, object> clones)
		{
			var copy = new Linker(addsItselfFirst);
			// Registering the copy before cloning Link lets a cycle that comes straight back to
			// this component find its copy in the map.
			if (addsItselfFirst)
				clones.Add(this, copy);
			copy.Link = Link switch { SceneNode n => n.Clone(clones), SceneComponent c => c.Clone(clones), _ => null };
			return copy;
		}
	}

	[Fact]
	public void ClonedReferencesThatLeadBackToAComponentShareOneCopy()
	{
		// a links to the child node, whose b links back to a.
		var node = new SceneNode("a");
		SceneNode child = node.InstantiateChild("b");
		var a = new Linker(false) { Link = child };
		node.Components.Add(a);
		child.Components.Add(new Linker(false) { Link = a });
		// Cloning the node must give b's copy a link to a's copy, not to the original a.
		SceneNode copy = node.Clone();
		var a2 = Assert.IsType<Linker>(Assert.Single(copy.Components));
		SceneNode child2 = Assert.Single(copy.Children);
		Assert.Same(child2, a2.Link);
		Assert.Same(a2, Assert.IsType<Linker>(Assert.Single(child2.Components)).Link);

		// c and d link straight to each other and add their copies first.
		var c = new Linker(true);
		c.Link = new Linker(true) { Link = c };
		// Cloning c clones d through Link, and d's Link resolves to the copy of c already in the
		// map.
		var c2 = (Linker)c.Clone(new Dictionary<object, object>());
		Assert.Same(c2, ((Linker)c2.Link!).Link);
	}

	[Fact]
	public void BodyCreatorStartsTheBodyAtItsNodesPose()
	{
		var root = new SceneRoot();
		SceneNode node = root.InstantiateChild("body", new Vector2(-3, 0), new Direction(1));
		(Vector2, Direction)? pose = null;
		// The creator is called as the wrapper is added, with the node's current location and
		// rotation, so pose is set without any update.
		node.Components.Add(new ScenePhysicsWrapper((_, location, rotation) =>
		{
			pose = (location, rotation);
			return new Body(root.PhysicsWorld);
		}));
		Assert.Equal((new Vector2(-3, 0), new Direction(1)), pose);
	}

	[Fact]
	public void SceneEmitterPutsNewParticlesInWorldSpaceOfItsNode()
	{
		var probe = new ParticleTests.StateProbe();
		var systemDef = new ParticleSystemDef();
		// Each new particle starts with velocity (1, 0) in the emitter's local space; the
		// post-initializers then move location, velocity and rotation into world space.
		systemDef.Initializers.Add(new ParticleOperatorConst { AIn = ParticleDataID.Allocate("velocity"), ResultOut = ParticleDataID.Allocate("velocity"), Operator = Operator.Add,
			Value = new FlexValue { Type = ParticleDataType.Vector2, Vector2Value = new Vector2(1, 0) } });
		systemDef.Updaters.Add(probe);
		using var system = new ParticleSystem(App.Graphics, systemDef);
		var emitterDef = new ParticleEmitterDef { EmitPerSecond = 32 };
		emitterDef.PostInitializers.Add(new ParticleLocationToWorldSpace());
		emitterDef.PostInitializers.Add(new ParticleVelocityToWorldSpace());
		emitterDef.PostInitializers.Add(new ParticleRotationToWorldSpace());
		var root = new SceneRoot();
		SceneNode parent = root.InstantiateChild("parent", new Vector2(10, 5), Direction.FromDegrees(90));
		parent.Scale = new Vector2(2, 2);
		SceneNode node = parent.InstantiateChild("emitter", new Vector2(3, 1));
		node.Components.Add(new SceneParticleEmitter(emitterDef, system));

		// At 32 particles per second, a 1/16 second update emits exactly 2 particles.
		root.Update(1 / 16.0);

		Assert.Equal(2, system.ParticleCount);
		// Location and velocity take two floats per particle and rotation one, so 2 particles give
		// 4, 4 and 2 values.
		float[] locations = ParticleTests.Floats(probe.State!, ParticleDataID.Lookup("location"), ParticleDataType.Vector2, 4);
		float[] velocities = ParticleTests.Floats(probe.State!, ParticleDataID.Lookup("velocity"), ParticleDataType.Vector2, 4);
		float[] rotations = ParticleTests.Floats(probe.State!, ParticleDataID.Lookup("rot"), ParticleDataType.Float, 2);
		// Expected values come from the node's own world transform: its world location, the local
		// (1, 0) offset turned to world, and its world rotation.
		Vector2 location = node.WorldLocation, velocity = node.TransformOffsetToWorld(new Vector2(1, 0));
		for (int i = 0; i < 2; i++)
		{
			Assert.Equal(location.X, locations[2 * i], 4);
			Assert.Equal(location.Y, locations[2 * i + 1], 4);
			Assert.Equal(velocity.X, velocities[2 * i], 4);
			Assert.Equal(velocity.Y, velocities[2 * i + 1], 4);
			Assert.Equal((float)node.WorldRotation, rotations[i], 4);
		}
	}

	/// <summary>
	/// Reports a fixed mouse location.
	/// </summary>
	sealed class MouseAt(int x, int y) : BaseInputFilter
	{
		/// <summary>
		/// The X cursor axis reads x, and every other integer axis reads y.
		/// </summary>
		public override void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value) => value = id == InputIntAxisID.CursorXLocation ? x : y;
	}

	sealed class GraphicsProbe : SceneComponent
	{
		public Matrix Transform;
		public IntRect? Viewport;
		public Vector2 Mouse;
		/// <summary>
		/// Records the graphics transform and viewport in effect while the scene draws.
		/// </summary>
		protected override void Draw(SceneViewport viewport, SceneCamera camera, SceneRoot root, RotRect viewRect) => (Transform, Viewport) = (App.Graphics.Transform, App.Graphics.Viewport);
		protected override void Input(Vector2 worldMouseLoc, SceneViewport viewport, SceneRoot root) => Mouse = worldMouseLoc;
	}

	[Fact]
	public void ViewportDrawsThroughTheCameraInItsRegionAndMapsTheMouseToWorld()
	{
		var root = new SceneRoot();
		// The region's top-left pixel maps to (80, 40), which is (100, 50) less half the 40 by 20
		// view, so Location is the view's center.
		var camera = new SceneCamera(new Vector2(40, 20)) { Location = new Vector2(100, 50) };
		var viewport = new SceneViewport(root, camera) { Region = new IntRect(10, 20, 400, 200) };
		var probe = new GraphicsProbe();
		root.InstantiateChild().Components.Add(probe);
		Matrix before = App.Graphics.Transform;

		viewport.Draw();
		IInputFilter filter = App.Input.InputFilter;
		// (10, 20) is the region's top-left corner; the previous filter goes back in finally so
		// later tests read real input.
		App.Input.InputFilter = new MouseAt(10, 20);
		try
		{
			viewport.Input();
		}
		finally
		{
			App.Input.InputFilter = filter;
		}

		Assert.Equal(camera.ViewMatrix, probe.Transform);
		Assert.Equal(new IntRect(10, 20, 400, 200), probe.Viewport);
		// Drawing must leave the graphics transform as it found it.
		Assert.Equal(before, App.Graphics.Transform);
		Assert.Equal(80, probe.Mouse.X, 4);
		Assert.Equal(40, probe.Mouse.Y, 4);
	}

	[Fact]
	public void TransformNetworkerMovesTheRemoteCopyToTheOwnersTransform()
	{
		// Port 0 lets the system pick free loopback ports; B's actual port is read back for the
		// connect.
		var udpA = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		var udpB = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		var a = new NetworkMessenger(7, new NonVirtualSocket(udpA, null, true));
		var b = new NetworkMessenger(7, new NonVirtualSocket(udpB, null, true));
		try
		{
			RemoteConnection? atB = null;
			b.ConnectionRequested += (_, e) =>
			{
				atB = e.Connection;
				e.Accept();
			};
			Task<ConnectionResult> connecting = a.ConnectTo(udpB.Client.LocalEndPoint!);
			// Pumps up to 500 rounds until the connect has finished and B has seen the request,
			// since both splitters need their connection.
			for (int i = 0; i < 500 && !(connecting.IsCompleted && atB != null); i++)
				Pump();
			var rootA = new SceneRoot { NetworkSplitter = new ChannelObjectIDSplitter(connecting.Result.Connection!) { ThrowIfChannelNotOpen = false }, LocalMessengerID = a.UniqueID };
			var rootB = new SceneRoot { NetworkSplitter = new ChannelObjectIDSplitter(atB!) { ThrowIfChannelNotOpen = false }, LocalMessengerID = b.UniqueID };
			SceneNode owned = rootA.InstantiateChild("owned", new Vector2(0, 0), Direction.FromDegrees(45));
			owned.Scale = new Vector2(2, 2);
			// Both networkers are built with a's id and the same 0, so the copy on B follows the
			// node owned on A.
			owned.Components.Add(new SceneTransformNetworker(a.UniqueID, 0));
			SceneNode copy = rootB.InstantiateChild("copy");
			copy.Components.Add(new SceneTransformNetworker(a.UniqueID, 0));

			for (int frame = 1; frame <= 60; frame++)
			{
				// x rises by 1/3 per frame until frame 30 reaches 10, then holds for 30 more
				// frames so the copy can settle on it.
				owned.Location = new Vector2(Math.Min(frame, 30) / 3f, 0);
				rootA.Update(1 / 30.0);
				Pump();
				rootB.Update(1 / 30.0);
			}

			Assert.Equal(10, copy.Location.X, 3);
			Assert.Equal(0, copy.Location.Y, 3);
			Assert.Equal(45, copy.Rotation.ToDegrees(), 1);
			Assert.Equal(new Vector2(2, 2), copy.Scale);
		}
		finally
		{
			a.ShutdownNetworking(true).Wait();
			b.ShutdownNetworking(true).Wait();
		}

		void Pump()
		{
			// Each round sends both sides' queued messages, waits briefly for loopback delivery,
			// then reads both.
			a.SendMessages();
			b.SendMessages();
			Thread.Sleep(2);
			a.ReceiveMessages();
			b.ReceiveMessages();
		}
	}
}
