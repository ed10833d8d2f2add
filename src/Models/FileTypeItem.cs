/*
 * A selectable file type that forwards each change of its selection to SelectionChanged.
 */
using System;

namespace Document_Viewer.Models
{
    public class FileTypeItem : SelectableItem
    {
        public string Extension { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Raised each time IsSelected changes.
        /// </summary>
        public event Action SelectionChanged;

        /// <summary>
        /// Reached only when SetProperty reports a change, so reassigning the same value raises
        /// nothing.
        /// </summary>
        protected override void OnSelectionChanged()
        {
            SelectionChanged?.Invoke();
        }
    }
}
