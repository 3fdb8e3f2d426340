/*
 * Round-trips one object graph through three serializers: an object text file saved to disk, a
 * binary stream, and an object bits node written to bytes. Every round trip must keep shared
 * references, polymorphic list elements, dictionaries, a boxed value, read-only collections and
 * multi-dimensional arrays, as AssertModel checks. Further tests send single values through text
 * and check that nodes pass through unchanged. They also check that relative paths resolve against
 * their file and that DeserializeAs chooses the concrete type. The last test shows a custom
 * serializer registered on a derived serializer leaves its base untouched.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Reflection;
using Ixmeno.IO;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Xunit;

namespace Ixmeno.Tests.Serialization;

public class SerializerTests
{
	/// <summary>
	/// TrackMultipleReferences is why one Part held by First, Second and Parts[0] must read back as
	/// a single instance.
	/// </summary>
	[ReflectiveSerialization, TrackMultipleReferences]
	public class Part
	{
		public string Name = "";
		public int Size;
	}

	[SerialBaseType]
	public interface IShape
	{
	}

	/// <summary>
	/// The text test in DeserializeAsReadsTheNamedType reaches Circle through IRound, not through
	/// IShape.
	/// </summary>
	[ReflectiveSerialization, SerialDerivedType(TypeName = "Round")]
	public class Circle : IShape, IRound
	{
		public float Radius;
	}

	/// <summary>
	/// No serialized members, as a particle renderer.
	/// </summary>
	[ReflectiveSerialization(Explicit = true), SerialDerivedType]
	public class Dot : IShape
	{
	}

	[DeserializeAs(typeof(Circle))]
	public interface IRound
	{
	}

	[ReflectiveSerialization]
	public class Model
	{
		public Part? First;
		public Part? Second;
		public List<Part> Parts = new();
		public List<IShape> Shapes = new();
		public Dictionary<string, int> Counts = new();
		/// <summary>
		/// The initializer adds "stale", and AssertModel expects exactly {"z": 3}, so reading must
		/// replace this dictionary's contents rather than merge into them.
		/// </summary>
		public IDictionary<string, int> Named = new Dictionary<string, int> { ["stale"] = 0 };
		/// <summary>
		/// Declared as object but holding a long, so AssertModel's check for 7L needs the runtime
		/// type kept, not only the number.
		/// </summary>
		public object? Anything;
		public TimeSpan Duration;
		public ReadOnlyCollection<int>? Fixed;
		/// <summary>
		/// Grid is 2 by 3; NoCells is 0 by 0 and is checked only by its rank of 2.
		/// </summary>
		public int[,]? Grid;
		public int[,]? NoCells;
	}

	private static Model MakeModel()
	{
		// The name contains commas, parentheses, a semicolon and quotes, so it reads back intact
		// only if the text writer keeps them out of its own syntax.
		var part = new Part { Name = "a, (b); \"c\"", Size = 3 };
		return new Model
		{
			First = part,
			Second = part,
			Parts = { part, new Part { Name = "other", Size = 4 } },
			Shapes = { new Circle { Radius = 2.5f }, new Dot() },
			Counts = { ["x"] = 1, ["y"] = 2 },
			Named = new Dictionary<string, int> { ["z"] = 3 },
			Anything = 7L,
			Duration = new TimeSpan(1, 2, 3, 4, 500),
			Fixed = new[] { 5, 6 }.AsReadOnly(),
			Grid = new[,] { { 1, 2, 3 }, { 4, 5, 6 } },
			NoCells = new int[0, 0],
		};
	}

	private static void AssertModel(Model m)
	{
		Assert.Same(m.First, m.Second);
		Assert.Same(m.First, m.Parts[0]);
		Assert.Equal("a, (b); \"c\"", m.First!.Name);
		Assert.Equal(4, m.Parts[1].Size);
		Assert.Equal(2.5f, Assert.IsType<Circle>(m.Shapes[0]).Radius);
		Assert.IsType<Dot>(m.Shapes[1]);
		Assert.Equal(2, m.Counts["y"]);
		Assert.Equal(new Dictionary<string, int> { ["z"] = 3 }, m.Named);
		Assert.Equal(7L, m.Anything);
		Assert.Equal(new TimeSpan(1, 2, 3, 4, 500), m.Duration);
		Assert.Equal(new[] { 5, 6 }, m.Fixed);
		Assert.Equal(new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, m.Grid);
		Assert.Equal(2, m.NoCells!.Rank);
	}

	[Fact]
	public void ObjectTextFileRoundTripsAGraph()
	{
		string path = Path.Combine(Path.GetTempPath(), $"ser-{Guid.NewGuid():N}.ot");
		try
		{
			var root = new OTFileNode(new AbsolutePath(path));
			var pt = new ProgressTracker();
			new ObjectTextSerializer().Write(root, MakeModel(), progressTracker: pt);
			// Writing the whole graph must bring the tracker to exactly 1.
			Assert.Equal(1f, pt.Progress);
			// Save has to happen before Load, which reads the file from disk.
			root.Save();
			AssertModel(new ObjectTextSerializer().Read<Model>(OTFileNode.Load(path)));
		}
		finally
		{
			File.Delete(path);
		}
	}

	[Fact]
	public void BinaryRoundTripsAGraph()
	{
		var ms = new MemoryStream();
		new BinarySerializer().Write(new BinaryWriter(ms), MakeModel());
		// Rewind the stream so the reader starts at the first written byte.
		ms.Position = 0;
		AssertModel(new BinarySerializer().Read<Model>(new BinaryReader(ms)));
	}

	[Fact]
	public void ObjectBitsRoundTripsAGraphThroughItsFileFormat()
	{
		var node = new OBNode();
		new ObjectBitsSerializer().Write(node, MakeModel());
		var ms = new MemoryStream();
		// Writing the node out to bytes and parsing it with new OBNode(ms) tests the file format,
		// not only the node held in memory.
		node.WriteTo(ms);
		ms.Position = 0;
		AssertModel(new ObjectBitsSerializer().Read<Model>(new OBNode(ms)));
	}

	/// <summary>
	/// Each value comes with the type it is written and read as, which lets a null int? and a
	/// List&lt;int&gt; declared as IList&lt;int&gt; be tested.
	/// </summary>
	public static TheoryData<object?, Type> Values => new()
	{
		{ "text, with (syntax); \"quotes\"", typeof(string) },
		{ long.MinValue, typeof(long) },
		{ 1.25f, typeof(float) },
		{ (ushort)65535, typeof(ushort) },
		{ (sbyte)-5, typeof(sbyte) },
		{ (int?)5, typeof(int?) },
		{ null, typeof(int?) },
		{ (1, "x, y"), typeof((int, string)) },
		{ new IPEndPoint(IPAddress.Loopback, 8080), typeof(IPEndPoint) },
		{ typeof(Dictionary<string, int[]>), typeof(Type) },
		{ new Dictionary<string, int> { ["a b"] = 1, ["C"] = 2 }, typeof(Dictionary<string, int>) },
		{ (FilePath)"dir/file.png", typeof(FilePath) },
		{ new List<int> { 1, 2 }, typeof(IList<int>) },
	};

	[Theory]
	[MemberData(nameof(Values))]
	public void DefaultSerializersRoundTripThroughText(object? value, Type type)
	{
		var root = new OTFileNode();
		var s = new ObjectTextSerializer();
		s.WriteToPath(root, "V", value, type);
		// Only V's defining text is parsed again, so the value is read from text rather than from
		// the node that was written.
		OTFileNode read = OTFileNode.Parse("V = " + root["V"].GetDefiningText());
		Assert.Equal(value, s.ReadFromPath(read, "V", type));
	}

	[Fact]
	public void NodesPassThroughAndPathsResolveAgainstTheirFile()
	{
		string file = Path.Combine(Path.GetTempPath(), "assets", "def.ot");
		// The file path passed to Parse makes "tex/a.png" resolve against the "assets" folder.
		OTFileNode root = OTFileNode.Parse("V = { A = (1, 2) }\nP = tex/a.png", file);
		var s = new ObjectTextSerializer();
		IOTNode node = s.ReadFromPath<IOTNode>(root, "V")!;
		// Reading an IOTNode gives back the node held in the tree, not a copy.
		Assert.Same(root["V"], node);
		var copy = new OTFileNode();
		s.WriteToPath(copy, "W", node);
		Assert.Equal(node.GetDefiningText(), copy["W"].GetDefiningText());
		Assert.Equal(new AbsolutePath(Path.Combine(Path.GetTempPath(), "assets", "tex", "a.png")), s.ReadFromPath<AbsolutePath>(root, "P"));
	}

	[Fact]
	public void DeserializeAsReadsTheNamedType()
	{
		OTFileNode root = OTFileNode.Parse("V = { Radius = 4 }");
		Assert.Equal(4f, Assert.IsType<Circle>(new ObjectTextSerializer().ReadFromPath<IRound>(root, "V")).Radius);
	}

	/// <summary>
	/// Writes an int as "n" followed by its digits and reads by dropping that first character and
	/// negating, so 5 is written as "n5" and read back as -5.
	/// </summary>
	private class NegatingSerializer : IObjectTextSerializer, IObjectTextDeserializer
	{
		public bool CanWrite(Type type) => type == typeof(int);
		public void Write(ObjectTextSerializer s, IOTNode dest, object? obj, Type type, ProgressTracker? progressTracker, MemberInfo? member) => OTFieldNode.Replace(dest, "n" + obj);
		public bool CanRead(Type type) => type == typeof(int);
		public object? Read(ObjectTextSerializer s, IOTNode source, Type type, ProgressTracker? progressTracker, MemberInfo? member) => -int.Parse(((OTFieldNode)source).Value[1..]);
	}

	[Fact]
	public void ACustomSerializerInADerivedSerializerWins()
	{
		var baseSerializer = new ObjectTextSerializer();
		var derived = new ObjectTextSerializer(baseSerializer);
		var root = new OTFileNode();
		// V is written by the base serializer, which never gets the custom pair.
		baseSerializer.WriteToPath(root, "V", 5);
		derived.RegisterCustomSerializer(new NegatingSerializer());
		derived.RegisterCustomDeserializer(new NegatingSerializer());
		derived.WriteToPath(root, "W", 5);
		Assert.Equal("5", root["V"].GetDefiningText());
		Assert.Equal("n5", root["W"].GetDefiningText());
		Assert.Equal(-5, derived.ReadFromPath<int>(root, "W"));
		// The base still reads V as 5, so what is registered on the derived serializer does not
		// reach its base.
		Assert.Equal(5, baseSerializer.ReadFromPath<int>(root, "V"));
	}
}
