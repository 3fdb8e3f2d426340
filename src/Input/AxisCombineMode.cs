namespace Ixmeno.Input;

/// <summary>
/// How a <see cref="MultiInputAxis"/> folds the values of its axes into one.
/// </summary>
public enum AxisCombineMode {
	Add,
	Multiply,
	Min,
	Max,
	FirstNonZero,
}
