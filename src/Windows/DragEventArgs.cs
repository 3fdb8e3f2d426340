/*
 * Carries dragged text to handlers; only DragEnter reads Accept back.
 */
namespace Ixmeno.Windows;

public class DragEventArgs :  EventArgs
{
    public string Text { get; }
    public bool Accept { get; set; }

    public DragEventArgs(string text)
    {
        Text = text;
    }
}
