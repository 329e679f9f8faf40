using System.Windows.Automation;

namespace SytaNex.Desktop;

/// <summary>
/// Read-only text boxes: boxes that can be read with tab navigation but
/// never typed into, so the reader gets named boxes and a standard
/// way to move through them without anything changing underneath.
/// </summary>
public static class ReadOnlyText
{
    /// <summary>
    /// The accessible name is reset on every call, even when the text is unchanged and left alone.
    /// </summary>
    public static void Set(System.Windows.Controls.TextBox box, string heading, string text)
    {
        // Replacing the same wording reenters this box's text changed
        // handler, which announces the same wording again.
        if (box.Text != text) box.Text = text;

        // The box's name is the heading followed by the text, on one
        // line, so the reader hears both on coming to the box.
        var spoken = text.Replace("\r\n", ". ").Replace("\n", ". ");
        // Empty text leaves the name as the bare heading with no trailing colon; heading "Total"
        // and text "1\n2" give "Total: 1. 2".
        AutomationProperties.SetName(box, spoken.Length > 0 ? heading + ": " + spoken : heading);
    }
}
