namespace Ixmeno.Developer.Profiling;

/// <summary>
/// A timed section of a profiled frame, nested in the sample that was open when it began. Times
/// are measured from the start of the frame.
/// </summary>
public class Sample
{
	public Sample(Sample? parent, TimeSpan startTime, string name, Graphics.Color color)
	{
		Parent = parent;
		StartTime = startTime;
		Name = name;
		Color = color;
	}

	/// <summary>
	/// The sample this one is nested in, or null at the top level.
	/// </summary>
	public Sample? Parent { get; }

	public TimeSpan StartTime { get; }

	/// <summary>
	/// Set when the sample ends.
	/// </summary>
	public TimeSpan EndTime { get; set; }

	public string Name { get; }

	public Graphics.Color Color { get; }
}
