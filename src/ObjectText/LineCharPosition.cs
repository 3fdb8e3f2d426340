/*
 * Immutable position compared by value, with == and != both going through Equals; ToString gives
 * "line:char", so (3, 7) prints "3:7".
 */
namespace Ixmeno.ObjectText;

/// <summary>
/// A position in ObjectText text: line and character, both counted from 1.
/// </summary>
public readonly struct LineCharPosition : IEquatable<LineCharPosition>
{
    public int Line { get; }
    public int Char { get; }

    /// <summary>
    /// Neither argument is checked, so zero or negative values are stored as given.
    /// </summary>
    public LineCharPosition(int line, int character)
    {
        Line = line;
        Char = character;
    }

    public override bool Equals(object? obj) => obj is LineCharPosition pos && Equals(pos);
    public bool Equals(LineCharPosition pos) => Line == pos.Line && Char == pos.Char;
    public override int GetHashCode() => HashCode.Combine(Line, Char);
    public override string ToString() => $"{Line}:{Char}";

    public static bool operator ==(LineCharPosition pos1, LineCharPosition pos2) => pos1.Equals(pos2);
    public static bool operator !=(LineCharPosition pos1, LineCharPosition pos2) => !pos1.Equals(pos2);
}
