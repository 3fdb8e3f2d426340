namespace Ixmeno.Particles.Updaters;

/// <summary>
/// The arithmetic a particle operator computes from A and B. The Dt forms scale B by the
/// particle's time step first; the Inv forms swap the operands.
/// </summary>
public enum Operator
{
    /// <summary>A + B</summary>
    Add,
    /// <summary>A + B * dt</summary>
    AddDt,
    /// <summary>A - B</summary>
    Subtract,
    /// <summary>A - B * dt</summary>
    SubtractDt,
    /// <summary>B - A</summary>
    InvSubtract,
    /// <summary>A * B</summary>
    Multiply,
    /// <summary>A * B^dt</summary>
    MultiplyPowDt,
    /// <summary>A / B</summary>
    Divide,
    /// <summary>B / A</summary>
    InvDivide,
    /// <summary>A % B</summary>
    Modulus,
    /// <summary>B % A</summary>
    InvModulus,
    /// <summary>The smaller of A and B</summary>
    Min,
    /// <summary>The larger of A and B</summary>
    Max,
}
