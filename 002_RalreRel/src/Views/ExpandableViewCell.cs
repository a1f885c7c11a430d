/*
 * Rotates an arrow element in a list cell to match whether the bound ExpandableViewModel is
 * expanded. When the binding context changes, the cell moves its PropertyChanged subscription to
 * the new view model and syncs the arrow at once. Later changes to MustShowExpandedView re-run the
 * same sync, which turns the arrow to 90 degrees when expanded and back to 0 when collapsed.
 */
using RalreRel.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalreRel.Views
{
    public class ExpandableViewCell : ViewCell
    {
        private ExpandableViewModel CurrentViewModel;

        /// <summary>
        /// Records which rotation was last applied, so an unchanged state starts no new animation.
        /// </summary>
        private bool IsShowingExtendedView;

        protected VisualElement TextureToRotate { get; set; }

        public ExpandableViewCell() : base()
        {
            this.IsShowingExtendedView = false;
            this.CurrentViewModel = null;
            this.TextureToRotate = null;
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unsubscribing first keeps a reused cell from reacting to the view model it showed
            // before.
            if (this.CurrentViewModel != null)
            {
                this.CurrentViewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
            }

            if (this.BindingContext != null)
            {
                if (this.BindingContext is ExpandableViewModel lViewModel)
                {
                    lViewModel.PropertyChanged += this.OnViewModelPropertyChanged;

                    this.CurrentViewModel = lViewModel;

                    await this.UpdateTextureToRotateIFN();
                }
            }
        }

        private async Task UpdateTextureToRotateIFN()
        {
            VisualElement lTextureToRotate = this.TextureToRotate;

            if (lTextureToRotate == null)
            {
                // With no TextureToRotate set, the element named TextureArrowDetail is used; if
                // neither exists, nothing rotates.
                lTextureToRotate = this.FindByName("TextureArrowDetail") as VisualElement;
            }

            if (lTextureToRotate != null)
            {
                if (this.CurrentViewModel.MustShowExpandedView)
                {
                    if (!this.IsShowingExtendedView)
                    {
                        // The flag is set before awaiting the 200 ms animation, so a change
                        // arriving mid-animation compares against the new state.
                        this.IsShowingExtendedView = true;

                        await lTextureToRotate.RotateTo(90, 200);
                    }
                }
                else
                {
                    if (this.IsShowingExtendedView)
                    {
                        this.IsShowingExtendedView = false;

                        await lTextureToRotate.RotateTo(0, 200);
                    }
                }
            }
        }


        protected async void OnViewModelPropertyChanged(object parSender, PropertyChangedEventArgs parArgs)
        {
            // Only this property affects the arrow; every other change is ignored.
            if (parArgs.PropertyName == "MustShowExpandedView")
            {
                if (this.CurrentViewModel != null)
                {
                    await this.UpdateTextureToRotateIFN();
                }
            }
        }
    }
}
