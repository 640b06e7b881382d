/*
 * Two ways to show a checkable item: a checkbox or a menu entry.
 */
namespace Prinotix.Forms;

public enum CheckItemViewType
{
    Checkbox,
    Menu
}
