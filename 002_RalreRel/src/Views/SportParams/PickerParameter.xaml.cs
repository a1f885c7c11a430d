/*
 * Offers a fixed list of choices for a sport parameter: the keys of the given pairs fill the
 * picker, and the value paired with the selected key is read back. Every selection change sends an
 * update through SportParamUpdateMessage, since validity is always true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreRel.Views.SportParams
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerParameter : Picker, IViewSportParameter
    {
        public int SessionSectionId { get; private set; }
        public string SportParameterName { get; private set; }

        private List<KeyValuePair<string, object>> AllowedValueAndObjectList;

        public PickerParameter(int parSessionSectionId, string parSportParameterName, List<KeyValuePair<string, object>> parAllowedValueAndObjectList)
        {
            InitializeComponent();

            var _allowedValue = new List<string>( parAllowedValueAndObjectList.Count);

            SessionSectionId = parSessionSectionId;
            SportParameterName = parSportParameterName;
            AllowedValueAndObjectList = parAllowedValueAndObjectList;
            foreach ( var _item in parAllowedValueAndObjectList)
            {
                _allowedValue.Add( _item.Key);
            }
            // Keys are added in list order, so a picker index points at the same index in
            // AllowedValueAndObjectList.
            ItemsSource = _allowedValue;
            // take first value as current value
            if ( ItemsSource.Count > 0)
                SelectedIndex = 0;

            // Attached after the first item is selected, so that initial selection sends no
            // update.
            SelectedIndexChanged += Picker_ItemChanged;
        }

        void Picker_ItemChanged(object parSender, EventArgs parArgs)
        {
            if (IsViewValueValid())
                SportParamUpdateMessage.SendMessageFromSessionSectionIdIFN(this);
        }

        // look for value according to current selected text
        public object GetViewSelectedObject()
        {
            // Needs a selection: with an empty list SelectedIndex stays -1 and this indexing
            // throws.
            return AllowedValueAndObjectList[SelectedIndex].Value;
        }

        public bool IsViewValueValid()
        {
            return true;
        }
    }
}
