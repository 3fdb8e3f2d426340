namespace Ixmeno;

/// <summary>
/// Checks that stay in force in every build.
/// </summary>
public static class Debug
{
	/// <summary>
	/// Throws an <see cref="InvalidOperationException" /> when <paramref name="condition" /> is false.
	/// </summary>
	public static void AssertThrow(bool condition, string? message = null)
	{
		if (!condition)
			throw new InvalidOperationException(message ?? "Assertion failed.");
	}
}
