namespace Ixmeno.Graphics.Text;

/// <summary>
/// Replaces each character before it is laid out, for example with '*' for passwords.
/// </summary>
public delegate char CharacterMask(char c);
