namespace SytaNex.Desktop;

/// One of the panes the main window switches between.
public interface IArea
{
    /// Put the keyboard focus where this pane should be worked from.
    void FocusFirst();
}
