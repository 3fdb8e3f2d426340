namespace Ixmeno;

/// <summary>
/// A custom <see cref="Exception" /> which is used when testing.
/// </summary>
public class TestException : Exception
{
	/// <summary>
	/// Constructs a <see cref="TestException" />.
	/// </summary>
	public TestException()
		: base("Test")
	{ }

	/// <summary>
	/// Constructs a <see cref="TestException" /> with the given exception message.
	/// </summary>
	public TestException(string message)
		: base(message)
	{ }

	/// <summary>
	/// Constructs a <see cref="TestException" /> with the given exception message and inner exception.
	/// </summary>
	public TestException(string message, Exception innerException)
		: base(message, innerException)
	{ }
}
