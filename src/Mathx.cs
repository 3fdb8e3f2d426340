using System.Numerics;
using static System.MathF;

namespace Ixmeno;

/// <summary>
/// Contains math constants and functions that built-in .NET does not provide.
/// </summary>
/// <remarks>
/// <see cref="Math"/> and <see cref="MathF"/> are exceptionally
/// well optimized so include almost all functions already.
///
/// For math functions this class is not recommended.
/// Only provided for generic math which is much weaker than specialized math.
/// </remarks>
public static partial class Mathx {
    /// <summary>
    ///   Represents the ratio of the circumference of a circle to its diameter, specified as a <see cref="double" />.
    /// </summary>
    public const double PI = 3.14159265358979323846264338327950288;

    /// <summary>
    ///   Represents the ratio of the circumference of a circle to its diameter, specified as a <see cref="float" />.
    /// </summary>
    /// <remarks>Equal to <c>3.14159274f</c>.</remarks>
    public const float PIf = 3.14159274f;

    /// <summary>
    ///   Represents the ratio of the circumference of a circle to its radius, specified as a <see cref="double" />.
    /// </summary>
    public const double TwoPI = 6.28318530717958647692528676655900577;

    /// <summary>
    ///   Represents the ratio of the circumference of a circle to its radius, specified as a <see cref="float" />.
    /// </summary>
    public const float TwoPIf = (float)(TwoPI);

    /// <summary>
    ///   A full turn in radians, the same value as <see cref="TwoPIf" />.
    /// </summary>
    public const float Tau = TwoPIf;

    /// <summary>
    ///   Represents half the ratio of the circumference of a circle to its diameter, specified as a <see cref="double" />.
    /// </summary>
    public const double HalfPI = 1.5707963267948966;

    /// <summary>
    ///   Represents half the ratio of the circumference of a circle to its diameter, specified as a <see cref="float" />.
    /// </summary>
    /// <remarks>Equal to <c>1.570796326794896619f</c>.</remarks>
    public const float HalfPIf = 1.570796326794896619f;

    /// <summary>
    ///   Represents the reciprocal of <see cref="PI" />, specified as a <see cref="double" />.
    /// </summary>
    /// <remarks>Equal to <c>0.31830988618379069122E0</c>.</remarks>
    public const double InvPI = 0.31830988618379069122E0;

    /// <summary>
    ///   Represents the reciprocal of <see cref="PIf" />, specified as a <see cref="float" />.
    /// </summary>
    /// <remarks>Equal to <c>0.31830987f</c>.</remarks>
    public const float InvPIf = 0.31830987f;

    /// <summary>
    ///   Represents the reciprocal of <see cref="TwoPI" />, specified as a <see cref="double" />.
    /// </summary>
    /// <remarks>Equal to <c>0.15915494309189533561E0</c>.</remarks>
    public const double InvTwoPI = 0.15915494309189535;

    /// <summary>
    ///   Represents the reciprocal of <see cref="TwoPIf" />, specified as a <see cref="float" />.
    /// </summary>
    /// <remarks>Equal to <c>0.15915494309189533561E0</c>.</remarks>
    public const float InvTwoPIf = (float)(InvTwoPI);

    /// <summary>
    ///   Represents the reciprocal of <see cref="HalfPI" />, specified as a <see cref="double" />.
    /// </summary>
    /// <remarks>Equal to <c>0.6366197723675814E0</c>.</remarks>
    public const double InvHalfPI = 0.6366197723675814;

    /// <summary>
    ///   Represents the reciprocal of <see cref="HalfPIf" />, specified as a <see cref="float" />.
    /// </summary>
    /// <remarks>Equal to <c>0.6366197648f</c>.</remarks>
    public const float InvHalfPIf = 0.63661975f;

    /// <summary>
    ///   Represents the natural logarithmic base, specified as a <see cref="double" />.
    /// </summary>
    public const double E = 2.718281828459045235360287471352662502;

    /// <summary>
    ///   Represents the natural logarithmic base, specified as a <see cref="float" />.
    /// </summary>
    /// <remarks>Equal to <c>2.71828180f</c>.</remarks>
    public const float Ef = 2.7182817f;
}
