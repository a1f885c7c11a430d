/*
 * Holds one expand/collapse flag for a bound view; it starts collapsed and raises PropertyChanged
 * only when the value really changes.
 */
using System.ComponentModel;

namespace RalreRel.ViewModels
{
    public class ExpandableViewModel : INotifyPropertyChanged
    {
        private bool InternalMustShowExpandedView;

        public ExpandableViewModel()
        {
            InternalMustShowExpandedView = false;
        }

        public bool MustShowExpandedView
        {
            get
            {
                return this.InternalMustShowExpandedView;
            }
            set
            {
                // Comparing first means writing the same value, for example from a two-way
                // binding, raises no notification.
                if (this.InternalMustShowExpandedView != value)
                {
                    this.InternalMustShowExpandedView = value;
                    OnPropertyChanged("MustShowExpandedView");
                }
            }
        }

        protected void OnPropertyChanged(string parPropertyName)
        {
            // The null check skips the event when no handler is subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(parPropertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
