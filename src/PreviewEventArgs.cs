/*
 * Event data carrying a single preview, set once at construction.
 */
namespace ZenriVel.Preview;

public class PreviewEventArgs : System.EventArgs
{
    public PreviewEventArgs(PreviewClass preview)
    {
        Preview = preview;
    }

    public PreviewClass Preview { get; }
}
