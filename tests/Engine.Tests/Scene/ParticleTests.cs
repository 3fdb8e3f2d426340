/*
 * Checks particle emission, movement, bounds, drawing, multithreaded updates, memory release,
 * integer vector operators and object-text round trips. Tests build a ParticleSystemDef from
 * initializers, which set up new particles, and updaters, which run each frame. A StateProbe
 * updater keeps the system's state, so the raw particle arrays can be read and written through a
 * dynamic method that returns data pointers as IntPtr. Locations advance by velocity × dt, so
 * positions can be checked exactly.
 */
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Null;
using Ixmeno.Numerics;
using Ixmeno.ObjectText;
using Ixmeno.Particles;
using Ixmeno.Particles.Updaters;
using Ixmeno.Performance;
using Ixmeno.Random;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Xunit;

namespace Ixmeno.Tests.Scene;

[Collection("App")]
public class ParticleTests
{
	/// <summary>
	/// These IDs are allocated once by name and shared by every test; other tests allocate their
	/// own names.
	/// </summary>
	static readonly ParticleDataID Location = ParticleDataID.Allocate("location");
	static readonly ParticleDataID Velocity = ParticleDataID.Allocate("velocity");

	/// <summary>
	/// Keeps the state its system runs on, so a test can read the particle data.
	/// </summary>
	internal sealed class StateProbe : IParticleDataUpdater
	{
		public ParticleSystemState? State;
		public bool AllowMultithreading => false;
		public bool UpdateAfterInit => true;
		public void UpdateParticles(ParticleSystemState state, in ParticleDeltaTime dt, int startIndex, int count, Rand rand) => State = state;
	}

	static ParticleSystemDef MovingDef(StateProbe probe)
	{
		var def = new ParticleSystemDef();
		// Velocity starts at zero, so adding the constant gives every new particle (2, -1). The
		// updater then adds velocity × dt to location each frame.
		def.Initializers.Add(new ParticleOperatorConst { AIn = Velocity, ResultOut = Velocity, Operator = Operator.Add,
			Value = new FlexValue { Type = ParticleDataType.Vector2, Vector2Value = new Vector2(2, -1) } });
		def.Updaters.Add(new ParticleOperator { DataType = ParticleDataType.Vector2, AIn = Location, BIn = Velocity, ResultOut = Location });
		def.Updaters.Add(probe);
		return def;
	}

	/// <summary>
	/// GetParticleData as an IntPtr, since this project compiles no unsafe code.
	/// </summary>
	static readonly Func<ParticleSystemState, ParticleDataID, ParticleDataType, IntPtr> DataOf = CreateDataOf();

	static Func<ParticleSystemState, ParticleDataID, ParticleDataType, IntPtr> CreateDataOf()
	{
		// The method is associated with the test module. The IL passes the three arguments to
		// GetParticleData and returns its pointer unchanged, read as IntPtr.
		var method = new DynamicMethod("DataOf", typeof(IntPtr), new[] { typeof(ParticleSystemState), typeof(ParticleDataID), typeof(ParticleDataType) }, typeof(ParticleTests).Module);
		ILGenerator il = method.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		il.Emit(OpCodes.Ldarg_1);
		il.Emit(OpCodes.Ldarg_2);
		il.Emit(OpCodes.Callvirt, typeof(ParticleSystemState).GetMethod(nameof(ParticleSystemState.GetParticleData))!);
		il.Emit(OpCodes.Ret);
		return method.CreateDelegate<Func<ParticleSystemState, ParticleDataID, ParticleDataType, IntPtr>>();
	}

	internal static float[] Floats(ParticleSystemState state, ParticleDataID id, ParticleDataType type, int count)
	{
		var values = new float[count];
		Marshal.Copy(DataOf(state, id, type), values, 0, count);
		return values;
	}

	static int[] Ints(ParticleSystemState state, ParticleDataID id, ParticleDataType type, int count)
	{
		var values = new int[count];
		Marshal.Copy(DataOf(state, id, type), values, 0, count);
		return values;
	}

	static void Write(ParticleSystemState state, ParticleDataID id, ParticleDataType type, int[] values) => Marshal.Copy(values, 0, DataOf(state, id, type), values.Length);

	static Vector2 LocationOf(StateProbe probe, int i)
	{
		// Vector2 data is stored as x, y pairs per particle, so particle i sits at floats 2i and
		// 2i+1.
		float[] xy = Floats(probe.State!, Location, ParticleDataType.Vector2, 2 * i + 2);
		return new Vector2(xy[2 * i], xy[2 * i + 1]);
	}

	[Fact]
	public void RateEmissionHoldsTheCountAndEachBatchMovesFromTheFrameAfterItsEmission()
	{
		var probe = new StateProbe();
		var def = MovingDef(probe);
		// 56 per second over 0.125 s steps emits 7 per update, reaching 56 after eight updates;
		// none are removed.
		def.EmitPerSecond = 56;
		using var system = new ParticleSystem(App.Graphics, def);

		for (int step = 0; step < 8; step++)
			system.Update(0.125);

		Assert.Equal(56, system.ParticleCount);
		for (int i = 0; i < 56; i++)
		{
			// Particle i belongs to batch i / 7, which is emitted in step i / 7 and moved in each
			// later step. Particle 0 moves 7 times to (1.75, -0.875), and particles 49 to 55 do
			// not move at all. This also shows that particles stay in emission order.
			int moves = 7 - i / 7;
			Assert.Equal(new Vector2(0.25f * moves, -0.125f * moves), LocationOf(probe, i));
		}
	}

	[Fact]
	public void MultithreadedPassesGiveTheSingleThreadedResultWithPerParticleDt()
	{
		// The multithreaded pass needs the worker pool running, so it is started only if it is not
		// already.
		if (!FastParallel.IsRunning) FastParallel.Start();
		var locations = new Vector2[2][];
		var bounds = new Rect?[2][];
		foreach (bool multithreaded in new[] { false, true })
		{
			var probe = new StateProbe();
			var def = MovingDef(probe);
			def.EnableMultithreading = multithreaded;
			def.FpsCompensation = FpsCompensationMode.Uniform;
			def.Renderer = new QuadParticleRenderer();
			using var system = new ParticleSystem(App.Graphics, def);
			// The 200 particles are spread over 0.5 s with per-particle dt. Particle 199 has moved
			// for 0.5 × 199/200 s, giving x = 2 × 0.4975.
			system.EmitOneShot(200, 0.5);
			locations[multithreaded ? 1 : 0] = Enumerable.Range(0, 200).Select(i => LocationOf(probe, i)).ToArray();
			// Bounds are taken before and after a 2 s update, so both passes must agree on them as
			// well.
			Rect? first = system.GetBoundingRect();
			system.Update(2);
			bounds[multithreaded ? 1 : 0] = new[] { first, system.GetBoundingRect() };
		}
		Assert.Equal(locations[0], locations[1]);
		Assert.Equal(new Vector2(2 * 0.5f * 199 / 200, -0.5f * 199 / 200), locations[1][199]);
		Assert.Equal(bounds[0], bounds[1]);
	}

	[Fact]
	public void DeallocUnusedFreesDataNotRequestedSinceThePreviousCall()
	{
		using var state = new ParticleSystemState(4);
		state.AllocParticles(1);
		ParticleDataID kept = ParticleDataID.Allocate("dealloc.kept"), dropped = ParticleDataID.Allocate("dealloc.dropped");
		Write(state, dropped, ParticleDataType.Int, new[] { 5 });
		Write(state, kept, ParticleDataType.Int, new[] { 7 });

		// Both fields were requested since the last call, so this call keeps them. Only kept is
		// requested before the next call, which frees dropped, so reading dropped again gives 0.
		state.DeallocUnused();
		DataOf(state, kept, ParticleDataType.Int);
		state.DeallocUnused();

		Assert.Equal(7, Ints(state, kept, ParticleDataType.Int, 1)[0]);
		Assert.Equal(0, Ints(state, dropped, ParticleDataType.Int, 1)[0]);
	}

	[Fact]
	public void EmissionCarriesFractionsAndScalesOneShots()
	{
		using var system = new ParticleSystem(App.Graphics, new ParticleSystemDef { EmitPerSecond = 8 });
		var emitter = new ParticleEmitter(new ParticleEmitterDef { EmitPerSecond = 24 }, system);
		var counts = new List<int>();
		for (int i = 0; i < 3; i++)
		{
			// The system rounds its 0.5 per frame up and owes the rest; the emitter truncates 1.5.
			system.Update(1 / 16.0);
			counts.Add(system.ParticleCount);
			emitter.Update(1 / 16.0);
			counts.Add(system.ParticleCount);
		}
		// The system turns 0.5 into 1 and owes 0.5, then gets 0.5 − 0.5 = 0, then 1 again. The
		// emitter turns 1.5 into 1 and carries 0.5, then emits 2, then 1. Interleaved, this gives
		// 1, 2, 2, 4, 5, 6.
		Assert.Equal(new[] { 1, 2, 2, 4, 5, 6 }, counts);

		emitter.EmissionScale = 0.1f;
		emitter.EmitOneShot(3, 0);
		system.EmissionScale = 0.5f;
		system.EmitOneShot(3, 0);
		// Three particles scaled by 0.1 and three scaled by 0.5 together add two to the six
		// already there.
		Assert.Equal(8, system.ParticleCount);
	}

	public static TheoryData<Operator> Operators => new(Enum.GetValues<Operator>());

	/// <summary>
	/// Each component of an integer vector must get what the Int path gives that component alone,
	/// with the dt of its own particle, over a range that does not start at 0.
	/// </summary>
	[Theory]
	[MemberData(nameof(Operators))]
	public void IntVectorOperatorsMatchTheIntOperatorPerComponent(Operator op)
	{
		// Particle 0 is outside the updated range, so its result must stay 0. dt holds one entry
		// per particle in the range, indexed from the range's start.
		const int start = 1, count = 3, all = start + count;
		var rand = new FastRand(1);
		using var dt = new ParticleDeltaTime(count);
		dt[0] = 0.5f;
		dt[1] = 2;
		dt[2] = 1.5f;
		int[] constant = { 3, 2, 5, 4 };
		var types = new[] { ParticleDataType.IntVector2, ParticleDataType.IntVector3, ParticleDataType.IntVector4 };

		for (int n = 2; n <= 4; n++)
		{
			ParticleDataType type = types[n - 2];
			IParticleDataUpdater[] vectorOps =
			{
				new ParticleOperator { DataType = type, Operator = op, AIn = Id("A", n), BIn = Id("B", n), ResultOut = Id("R", n) },
				new ParticleScalarOperator { DataType = type, Operator = op, AIn = Id("F", 1), BIn = Id("B", n), ResultOut = Id("R", n) },
				new ParticleOperatorConst { Operator = op, AIn = Id("A", n), ResultOut = Id("R", n), Value = new FlexValue { Type = type,
					IntVector2Value = new IntVector2(3, 2), IntVector3Value = new IntVector3(3, 2, 5), IntVector4Value = new IntVector4(3, 2, 5, 4) } },
			};
			int[] a = new int[all * n], b = new int[all * n];
			for (int c = 0; c < all * n; c++)
			{
				// Values depend on both particle and component, so a swapped index shows up. For n
				// = 3, particle 1 component 2 has a = 20 and b = 5.
				a[c] = 7 + 3 * (c / n) + 5 * (c % n);
				b[c] = 2 + c / n + c % n;
			}
			for (int v = 0; v < vectorOps.Length; v++)
			{
				using var state = new ParticleSystemState(8);
				state.AllocParticles(all);
				Write(state, Id("A", n), type, a);
				Write(state, Id("B", n), type, b);
				// This is the scalar operand: one float per particle, from 6.5 to 9.5.
				Marshal.Copy(new[] { 6.5f, 7.5f, 8.5f, 9.5f }, 0, DataOf(state, Id("F", 1), ParticleDataType.Float), all);
				vectorOps[v].UpdateParticles(state, in dt, start, count, rand);
				int[] result = Ints(state, Id("R", n), type, all * n);

				for (int k = 0; k < n; k++)
				{
					IParticleDataUpdater intOp = v switch
					{
						0 => new ParticleOperator { DataType = ParticleDataType.Int, Operator = op, AIn = Id("a", 1), BIn = Id("b", 1), ResultOut = Id("r", 1) },
						1 => new ParticleScalarOperator { DataType = ParticleDataType.Int, Operator = op, AIn = Id("F", 1), BIn = Id("b", 1), ResultOut = Id("r", 1) },
						_ => new ParticleOperatorConst { Operator = op, AIn = Id("a", 1), ResultOut = Id("r", 1), Value = new FlexValue { Type = ParticleDataType.Int, IntValue = constant[k] } },
					};
					// Component k of every particle is copied into plain Int fields for the
					// one-component run.
					Write(state, Id("a", 1), ParticleDataType.Int, Enumerable.Range(0, all).Select(p => a[p * n + k]).ToArray());
					Write(state, Id("b", 1), ParticleDataType.Int, Enumerable.Range(0, all).Select(p => b[p * n + k]).ToArray());
					// This uses the same range, dt and random source as the vector run.
					intOp.UpdateParticles(state, in dt, start, count, rand);
					int[] expected = Ints(state, Id("r", 1), ParticleDataType.Int, all);
					Assert.Equal(0, result[k]);
					for (int p = start; p < all; p++)
						Assert.True(expected[p] == result[p * n + k], $"{vectorOps[v].GetType().Name} {type} {op}: particle {p} component {k} is {result[p * n + k]}, not {expected[p]}");
				}
			}
		}

		// Id is called wherever an ID is needed, so the test relies on Allocate returning the same
		// ID for a repeated name. Putting n in the name keeps each width's fields apart.
		static ParticleDataID Id(string name, int n) => ParticleDataID.Allocate($"ops.{name}{n}");
	}

	/// <summary>
	/// Keeps the quads of each array draw.
	/// </summary>
	sealed class QuadRecorder : NullGraphicsManager
	{
		public readonly List<Quad[]> Draws = new();
		public QuadRecorder() : base(App.Window) { }
		/// <summary>
		/// Records only Quad arrays, copying the drawn slice.
		/// </summary>
		public override void Draw<T>(GraphicsArray<T> array, int start, int count)
		{
			if (array is GraphicsArray<Quad> quads)
				Draws.Add(quads.Skip(start).Take(count).ToArray());
		}
	}

	[Fact]
	public void QuadRendererDrawsAndBoundsEachParticle()
	{
		var def = new ParticleSystemDef { Renderer = new QuadParticleRenderer() };
		// Scale 2 gives bounds reaching 1 unit either side of each particle.
		def.Initializers.Add(new ParticleOperatorConst { AIn = ParticleDataID.Allocate("scale"), ResultOut = ParticleDataID.Allocate("scale"), Operator = Operator.Add,
			Value = new FlexValue { Type = ParticleDataType.Float, FloatValue = 2 } });
		def.Initializers.Add(new ParticleOperatorConst { AIn = Velocity, ResultOut = Velocity, Operator = Operator.Add,
			Value = new FlexValue { Type = ParticleDataType.Vector2, Vector2Value = new Vector2(4, 0) } });
		def.Updaters.Add(new ParticleOperator { DataType = ParticleDataType.Vector2, AIn = Location, BIn = Velocity, ResultOut = Location });
		using var gfx = new QuadRecorder();
		using var system = new ParticleSystem(gfx, def);

		system.EmitOneShot(1, 0);
		system.Draw();
		system.Update(0.5);
		system.EmitOneShot(1, 0);
		// The first particle moved 4 × 0.5 = 2, while the second, emitted after the update, is
		// still at 0, so x runs from -1 to 3.
		Assert.Equal(Rect.FromEdges(-1, -1, 3, 1), system.GetBoundingRect());
		system.Draw();

		Assert.Equal(2, gfx.Draws.Count);
		Assert.Single(gfx.Draws[0]);
		// The midpoint of V1 and V4 gives each quad's centre x. The older particle is drawn first.
		Assert.Equal(new[] { 2f, 0f }, gfx.Draws[1].Select(q => (q.V1.Location.X + q.V4.Location.X) / 2));
		system.Clear();
		Assert.Null(system.GetBoundingRect());
		// Changing the def after the system is built still takes effect. 2 per second over 0.5 s
		// emits one particle, which does not move in its first frame.
		def.EmitPerSecond = 2;
		system.Update(0.5);
		Assert.Equal(Rect.FromEdges(-1, -1, 1, 1), system.GetBoundingRect());
	}

	[Fact]
	public void ParticleDefRoundTripsThroughObjectTextByNames()
	{
		var def = new ParticleSystemDef { EmitPerSecond = 3 };
		def.Initializers.Add(new ParticleOperatorConst { AIn = ParticleDataID.Allocate("text.a"), ResultOut = ParticleDataID.Allocate("text.r"), Operator = Operator.Max,
			Value = new FlexValue { Type = ParticleDataType.IntVector3, IntVector3Value = new IntVector3(1, -2, 3) } });
		// Color values are carried in Vector4Value.
		def.Updaters.Add(new ParticleOperatorConst { Value = new FlexValue { Type = ParticleDataType.Color, Vector4Value = new System.Numerics.Vector4(0.5f, 1, 0, 0.25f) } });
		var file = new OTFileNode();
		App.ObjectTextSerializer.Write(file, def);

		var back = App.ObjectTextSerializer.Read<ParticleSystemDef>(OTFileNode.Parse(OTWriter.WriteFile(file)));

		Assert.Equal(3, back.EmitPerSecond);
		var init = Assert.IsType<ParticleOperatorConst>(Assert.Single(back.Initializers));
		// IDs are written by name and looked up again on reading.
		Assert.Equal((ParticleDataID.Lookup("text.a"), ParticleDataID.Lookup("text.r"), Operator.Max), (init.AIn, init.ResultOut, init.Operator));
		Assert.Equal(new FlexValue { Type = ParticleDataType.IntVector3, IntVector3Value = new IntVector3(1, -2, 3) }, init.Value);
		var update = Assert.IsType<ParticleOperatorConst>(Assert.Single(back.Updaters));
		Assert.Equal(new System.Numerics.Vector4(0.5f, 1, 0, 0.25f), update.Value.Vector4Value);
	}
}
