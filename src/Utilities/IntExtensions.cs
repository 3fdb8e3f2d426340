using System.Numerics;

namespace Ixmeno.Utilities;

public static class IntExtensions
{
	/// <summary>
	/// True for 1, 2, 4, 8 and so on; false for zero and negative values.
	/// </summary>
	public static bool IsPowerOf2(this int value) => BitOperations.IsPow2(value);

	/// <summary>
	/// The smallest power of two at least <paramref name="value" />: 5 gives 8, 8 gives 8. Zero and
	/// negative values give 0.
	/// </summary>
	public static int Pow2Ceiling(this int value) => value <= 0 ? 0 : (int)BitOperations.RoundUpToPowerOf2((uint)value);
}
