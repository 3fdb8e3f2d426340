using System.Reflection;
using Ixmeno.Gui.Quick;

namespace Ixmeno.Developer.Editing;

/// <summary>
/// A type that draws its own editor instead of having its members edited through reflection.
/// </summary>
public interface IEditable
{
    /// <summary>
    /// How the editor of this object is placed among the members of its owner.
    /// </summary>
    EditorFormFactor GetEditorFormFactor(EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags);

    /// <summary>
    /// Draws the editor and returns the object's new value; the object itself when it is unchanged
    /// or was changed in place.
    /// </summary>
    object? OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo? member, string curPath, EditorFlags flags);
}
