namespace Ixmeno.Application;

/// <summary>
/// The order of the input, update and draw phases in each frame of the <see cref="Director"/>.
/// </summary>
public enum GameLoopOrder
{
    /// <summary>
    /// The default order.
    /// </summary>
    InputUpdateDrawPresent = 0,
    UpdateInputDrawPresent,
    InputDrawUpdatePresent,
    UpdateDrawInputPresent,
    DrawInputUpdatePresent,
    DrawUpdateInputPresent,
}
