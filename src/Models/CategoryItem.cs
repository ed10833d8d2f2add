/*
 * A selectable category holding name, description and icon text for the views.
 */
namespace Document_Viewer.Models
{
    public class CategoryItem : SelectableItem
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
    }
}
