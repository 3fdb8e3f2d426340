/*
 * Round-trips geometry values through the text, binary and object-bits serializers and compares
 * what comes back. Each Through helper writes the value into that format's container, serializes
 * the container to text or a stream, and reads the value back from a fresh parse. ThroughText also
 * returns the written text so a test can inspect how a value was spelled. The tests cover rotated
 * rects, directions in degrees or bare radians, and ranges of integer vectors.
 */
using Ixmeno.Geometry;
using Ixmeno.ObjectBits;
using Ixmeno.ObjectText;
using Ixmeno.Serialization.Binary;
using Ixmeno.Serialization.ObjectBits;
using Ixmeno.Serialization.ObjectText;
using Xunit;

namespace Ixmeno.Tests.Geometry;

public class SerializationTests
{
	static T ThroughText<T>(T value, out string text)
	{
		var s = new ObjectTextSerializer();
		IOTNode root = new OTFileNode();
		// MakeAtPath takes the root by ref and creates node V under it. The file is then written
		// out and reparsed, so the read goes through the text form and not the in-memory nodes.
		s.Write(OTNode.MakeAtPath(ref root, "V"), value);
		text = OTWriter.WriteFile((OTFileNode)root);
		return s.Read<T>(OTFileNode.Parse(text)["V"]);
	}

	static T ThroughBinary<T>(T value)
	{
		var s = new BinarySerializer();
		var stream = new MemoryStream();
		// leaveOpen keeps the memory stream usable after the writer is disposed and flushed; the
		// stream is then rewound so the reader starts at the first byte.
		using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, leaveOpen: true))
			s.Write(writer, value);
		stream.Position = 0;
		using var reader = new BinaryReader(stream);
		return s.Read<T>(reader);
	}

	static T ThroughObjectBits<T>(T value)
	{
		var s = new ObjectBitsSerializer();
		var node = new OBNode();
		s.Write(node, value);
		var stream = new MemoryStream();
		node.WriteTo(stream);
		stream.Position = 0;
		return s.Read<T>(new OBNode(stream));
	}

	[Fact]
	public void RotRectsRoundTripThroughEachFormat()
	{
		var rr = new RotRect(new Vector2(1.5f, -2), new Vector2(3, 4.25f), new Direction(0.5f));
		Assert.Equal(rr, ThroughBinary(rr));
		Assert.Equal(rr, ThroughObjectBits(rr));
		// Text keeps the rotation in degrees, so only the last bits of the radians may move.
		var read = ThroughText(rr, out string text);
		// A trailing d marks a value in degrees, as the next test's input shows.
		Assert.Contains("d", text);
		Assert.Equal(rr.Rect, read.Rect);
		Assert.True(rr.Rotation.AngularDistanceTo(read.Rotation) < 1e-6f);
	}

	[Fact]
	public void DirectionsReadDegreesAndBareRadiansFromText()
	{
		var s = new ObjectTextSerializer();
		// 90d must read as Direction.Down, and 540d as Direction.Left after wrapping by 360 to 180
		// degrees; 1.5 without a d is taken as radians unchanged.
		var file = OTFileNode.Parse("A = 90d\nB = 1.5\nC = 540d\n");
		Assert.True(Direction.Down.AngularDistanceTo(s.Read<Direction>(file["A"])) < 1e-6f);
		Assert.Equal(1.5f, (float)s.Read<Direction>(file["B"]));
		Assert.True(Direction.Left.AngularDistanceTo(s.Read<Direction>(file["C"])) < 1e-5f);
	}

	[Fact]
	public void RangesOfIntVector3KeepBothEnds()
	{
		var ranged = new Range<IntVector3>(new IntVector3(1, 2, 3), new IntVector3(4, -5, 6));
		Assert.True(ranged.IsRanged);
		Assert.Equal(ranged, ThroughText(ranged, out _));
		Assert.Equal(ranged, ThroughBinary(ranged));
		// The implicit conversion from a single value gives a Range that is not ranged, and it
		// must round-trip that way.
		Range<IntVector3> single = new IntVector3(7, 8, 9);
		Assert.False(single.IsRanged);
		Assert.Equal(single, ThroughText(single, out _));
		// The two ranges differ only in the z of the upper end, 6 against 7, and the first must
		// compare lower.
		Assert.True(ranged.CompareTo(new Range<IntVector3>(new IntVector3(1, 2, 3), new IntVector3(4, -5, 7))) < 0);
	}
}
