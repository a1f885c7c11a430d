/*
 * Shows one sport parameter as a row: a view model built from the parameter and field name becomes
 * the binding context, and an edit or display view is placed inside SessionFieldLayout. The
 * constructors differ in content: a caller-supplied edit view with no parameter, a caller-supplied
 * edit view for an existing parameter, or a read-only label of the formatted parameter. Each sets
 * BindingContext before InitializeComponent and adds content only afterwards, because the named
 * XAML elements are assigned by InitializeComponent. Owners check input through
 * CheckAndUpdateViewValueValidity and receive remove taps through RemoveSportParamViewRequested.
 */
using RalreRel.Models.SportParams;
using RalreRel.ViewModels;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneSportParamTextView : StackLayout, IOneSportParamView
    {
        private View FieldContentView;
        private OneSessionTextFieldViewModel ViewModel;
        /// <summary>
        /// Records whether the name label currently has the error color, so a later successful
        /// check restores the standard color only when needed.
        /// </summary>
        private bool IsInErrorState;

        public OneSportParamTextView(string parFieldName, View parEditFieldView)
	    {
            this.BindingContext = this.ViewModel = new OneSessionTextFieldViewModel(parFieldName);

            InitializeComponent();

            this.IsInErrorState = false;

            this.FieldContentView = parEditFieldView;
            if (this.FieldContentView != null)
                this.SessionFieldLayout.Children.Add(this.FieldContentView);

            this.ImageRemoveSportParameter.IsVisible = false;
	    }

        public OneSportParamTextView(ISportParameter parSportParam, string parFieldName, View parEditFieldView)
        {
            this.BindingContext = this.ViewModel = new OneSessionTextFieldViewModel(parSportParam, parFieldName);

            InitializeComponent();

            this.IsInErrorState = false;

            this.FieldContentView = parEditFieldView;
            if (this.FieldContentView != null)
                this.SessionFieldLayout.Children.Add(this.FieldContentView);

            // The remove icon appears only when the parameter allows removal in edit mode; the
            // other constructors always hide it.
            this.ImageRemoveSportParameter.IsVisible = parSportParam.CanRemoveParameterInEditMode;
        }

        public OneSportParamTextView(ISportParameter parSportParam, string parFieldName)
        {
            this.BindingContext = this.ViewModel = new OneSessionTextFieldViewModel(parSportParam, parFieldName);

            InitializeComponent();

            this.IsInErrorState = false;

            // The content here is a display label, not an editor, so
            // CheckAndUpdateViewValueValidity treats it as valid unless the label implements
            // IViewSportParameter.
            LabelSportParameter newEditFieldView = new LabelSportParameter(parSportParam.GetParameterFormatedForInterface());

            this.FieldContentView = newEditFieldView;
            if (this.FieldContentView != null)
                this.SessionFieldLayout.Children.Add(this.FieldContentView);

            this.ImageRemoveSportParameter.IsVisible = false;
        }

        public ISportParameter GetSportParams()
        {
            return this.ViewModel.SportParam;
        }

        public View GetFieldContentView()
        {
            return this.FieldContentView;
        }

        /// <summary>
        /// Both color keys must be present in Application.Current.Resources, since the value is
        /// read by key and cast to Color.
        /// </summary>
        public void SetIsInErrorState(bool parIsInErrorState)
        {
            this.IsInErrorState = parIsInErrorState;

            if(this.IsInErrorState == true)
                this.SessionFieldNameLabel.TextColor = (Color)Application.Current.Resources["ErrorTextColor"];
            else
                this.SessionFieldNameLabel.TextColor = (Color)Application.Current.Resources["StandardTextColor"];
        }
        /// <summary>
        /// Only content implementing IViewSportParameter is checked, and any other view passes. For
        /// example, invalid input returns false and colors the label with the error color; after
        /// the input is corrected, the next call returns true and restores the standard color.
        /// </summary>
        public bool CheckAndUpdateViewValueValidity()
        {
            if (this.FieldContentView is IViewSportParameter newCurrentOneParamView)
            {
                if (newCurrentOneParamView.IsViewValueValid() == false)
                {
                    this.SetIsInErrorState(true);
                    return false;
                }
            }

            if (this.IsInErrorState == true)
                this.SetIsInErrorState(false);

            return true;
        }

        public event RemoveSportParamViewEventHandler RemoveSportParamViewRequested;

        private void OnRemoveSportParameter_TapGestureEvent(object parSender, EventArgs parArgs)
        {
            // Passes this view as the argument so the listener can tell which row asked to be
            // removed.
            this.RemoveSportParamViewRequested?.Invoke(this);
        }
    }
}
