/*
 * Gives items a selection flag that notifies bindings and lets subclasses react to real changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Document_Viewer.Models
{
    /// <summary>
    /// An item the views tick; IsSelected raises PropertyChanged.
    /// </summary>
    public class SelectableItem : ObservableObject
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // SetProperty returns false for an unchanged value, so the hook runs only on an
                // actual flip.
                if (SetProperty(ref _isSelected, value))
                {
                    OnSelectionChanged();
                }
            }
        }

        protected virtual void OnSelectionChanged()
        {
        }
    }
}
