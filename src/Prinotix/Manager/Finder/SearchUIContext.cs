/*
 * Keeps one shared, nullable WinForms control in a public static field that any code can read or
 * replace.
 */
namespace Prinotix.Manager.Finder;

public static class SearchUiContext
{
    public static System.Windows.Forms.Control? UiControl;
}
