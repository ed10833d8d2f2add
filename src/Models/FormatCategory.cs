/*
 * A selectable item with no members beyond those of SelectableItem.
 */
namespace Document_Viewer.Models
{
    public class FormatCategory : SelectableItem
    {
    }
}
