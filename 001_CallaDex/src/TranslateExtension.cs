using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CallaDex
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider parServiceProvider)
        {
            // The provider is not used, so code may pass null. A missing key shows the key itself.
            if (Text == null)
            {
                return string.Empty;
            }
            return Localisation.ResourceManager.GetString(Text, Localisation.Culture) ?? Text;
        }
    }
}
