/*
 * Checks weighted nested progress tracking, variable-length unsigned integer encoding, and
 * portable hashes that must match fixed or equivalent values.
 */
using Ixmeno.IO;
using Ixmeno.PortableHashing;
using Ixmeno.Serialization;
using Xunit;

namespace Ixmeno.Tests.Serialization;

public class SupportTests
{
	[Fact]
	public void ProgressNestsByWeightClampsAndReachesOne()
	{
		var pt = new ProgressTracker();
		// The outer operation has 4 steps, so one step adds 0.25.
		using (pt.BeginSubOperation(4))
		{
			pt.IncreaseProgress();
			Assert.Equal(0.25f, pt.Progress);
			// The inner operation spans two outer steps; its 5 steps overshoot and are clamped to
			// that share, giving 0.25 + 0.5 = 0.75.
			using (pt.BeginSubOperation(2, "inner", 2))
			{
				pt.IncreaseProgress(5);
				Assert.Equal(0.75f, pt.Progress);
				Assert.Equal("inner", pt.CurrentName);
			}
			Assert.Equal(0.75f, pt.Progress);
			// Three more steps would pass 1, and progress is clamped there.
			pt.IncreaseProgress(3);
		}
		Assert.Equal(1f, pt.Progress);
		Assert.Throws<InvalidOperationException>(pt.EndSubOperation);
	}

	[Theory]
	[InlineData(127u, 1)]
	[InlineData(128u, 2)]
	[InlineData(uint.MaxValue, 5)]
	public void VarintsTakeTheirSizeAndReadBack(uint value, int size)
	{
		var ms = new MemoryStream();
		new BinaryWriter(ms).WriteVariableLength(value);
		// Sizes fit seven value bits per byte: 127 fits in one, 128 needs two, and 32 bits need
		// five.
		Assert.Equal(size, ms.Length);
		Assert.Equal((uint)size, value.GetVariableLengthBytes());
		ms.Position = 0;
		Assert.Equal(value, new BinaryReader(ms).ReadVariableLengthUInt32());
	}

	[ReflectivePortableHashing]
	public class Hashed
	{
		public int A = 5;
		public string B = "ab";
		public int this[int i] => i;
	}

	[ReflectivePortableHashing(Explicit = true)]
	public class Marked(int secret)
	{
		[PortableHash] private int _secret = secret;
	}

	public class DerivedMarked(int secret) : Marked(secret)
	{
	}

	[Fact]
	public void PortableHashIsAFixedValue()
	{
		Assert.Equal(-840377517, new PortableHasher().GetPortableHash(new Hashed()));
		// SortedSet yields 1 then 2, so hashed as ICollection<int> it matches the list.
		Assert.Equal(new PortableHasher().GetPortableHash(new List<int> { 1, 2 }), new PortableHasher().GetPortableHash(new SortedSet<int> { 2, 1 }, typeof(ICollection<int>)));
		// The marked private field in the base class takes part in the derived type's hash.
		Assert.NotEqual(new PortableHasher().GetPortableHash(new DerivedMarked(1)), new PortableHasher().GetPortableHash(new DerivedMarked(2)));
	}
}
