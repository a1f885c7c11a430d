/*
 * Declares a Xamarin.Forms routing effect for a Switch, with two attached colour properties that
 * the platform effect reads through GetTrueColor and GetFalseColor. Both read as Color.Default
 * when unset.
 */
using Xamarin.Forms;

namespace RalreRel.Views.Effects
{
    /// <summary>
    /// Colours a Switch with FalseColor when OFF and TrueColor when ON (platform side:
    /// Droid/Views/Effects/ChangeColorSwitchEffect.cs).
    /// </summary>
    public class ChangeColorSwitchEffect : RoutingEffect
    {
        public const string GroupName = "RalreRel";

        public static readonly BindableProperty TrueColorProperty = BindableProperty.CreateAttached("TrueColor", typeof(Color), typeof(ChangeColorSwitchEffect), Color.Default);
        public static readonly BindableProperty FalseColorProperty = BindableProperty.CreateAttached("FalseColor", typeof(Color), typeof(ChangeColorSwitchEffect), Color.Default);

        /// <summary>
        /// The resolved id is "RalreRel.ChangeColorSwitchEffect", so the platform effect must be
        /// exported under that group name and effect name, or Forms attaches nothing to the Switch.
        /// </summary>
        public ChangeColorSwitchEffect() : base(GroupName + "." + nameof(ChangeColorSwitchEffect))
        {
        }

        public static Color GetTrueColor(BindableObject parView) => (Color)parView.GetValue(TrueColorProperty);
        public static Color GetFalseColor(BindableObject parView) => (Color)parView.GetValue(FalseColorProperty);
    }
}
