/*
 * Tints an Android SwitchCompat's track and thumb with one color pair when on and another when
 * off. The two colors are read from attached properties on the shared effect class. Each track
 * color is the matching thumb color with its luminosity lowered by 0.25. The effect subscribes to
 * CheckedChange on attach and unsubscribes on detach, both only on API level 16 and above.
 */
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Android.Support.V7.Widget;
using Android.Graphics;

[assembly: Xamarin.Forms.ResolutionGroupName(RalreRel.Views.Effects.ChangeColorSwitchEffect.GroupName)]
[assembly: Xamarin.Forms.ExportEffect(typeof(RalreRel.Droid.Views.Effects.ChangeColorSwitchEffect), "ChangeColorSwitchEffect")]

/// <summary>
/// The ChangeColorSwitchEffect sets different colors if the Switch is OFF or ON.
/// </summary>
namespace RalreRel.Droid.Views.Effects
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class ChangeColorSwitchEffect : PlatformEffect
    {
        /// <summary>
        /// Colors are read once at attach time, so later changes to the properties are not applied.
        /// </summary>
        private Xamarin.Forms.Color _trueColor;
        private Xamarin.Forms.Color _falseColor;
        private Xamarin.Forms.Color _falseColorDarker;
        private Xamarin.Forms.Color _trueColorDarker;

        protected override void OnAttached()
        {
            // Only for >= Android 4
            if ((int)Build.VERSION.SdkInt >= 16)
            {
                _trueColor = (Xamarin.Forms.Color)Element.GetValue(RalreRel.Views.Effects.ChangeColorSwitchEffect.TrueColorProperty);
                _falseColor = (Xamarin.Forms.Color)Element.GetValue(RalreRel.Views.Effects.ChangeColorSwitchEffect.FalseColorProperty);
                // Luminosity is on a 0 to 1 scale, so a color at 0.6 becomes 0.35.
                _falseColorDarker = _falseColor.AddLuminosity(-0.25);
                _trueColorDarker = _trueColor.AddLuminosity(-0.25);

                // The cast requires the native control to be a SwitchCompat; any other control
                // type throws here.
                var toggleSwitch = (SwitchCompat)Control;
                toggleSwitch.CheckedChange += OnCheckedChange;
                // Both drawables start with the colours of the switch's initial state.
                toggleSwitch.TrackDrawable.SetColorFilter((toggleSwitch.Checked ? _trueColorDarker : _falseColorDarker).ToAndroid(), PorterDuff.Mode.Multiply);
                toggleSwitch.ThumbDrawable.SetColorFilter((toggleSwitch.Checked ? _trueColor : _falseColor).ToAndroid(), PorterDuff.Mode.Multiply);
            }
        }

        /// <summary>
        /// Recolors both drawables on every toggle, with the darker shade on the track and the
        /// plain shade on the thumb. Multiply mode keeps each drawable's own shading under the
        /// tint.
        /// </summary>
        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            if (checkedChangeEventArgs.IsChecked)
            {
                ((SwitchCompat)Control).TrackDrawable.SetColorFilter(_trueColorDarker.ToAndroid(), PorterDuff.Mode.Multiply);
                ((SwitchCompat)Control).ThumbDrawable.SetColorFilter(_trueColor.ToAndroid(), PorterDuff.Mode.Multiply);
            }
            else
            {
                ((SwitchCompat)Control).TrackDrawable.SetColorFilter(_falseColorDarker.ToAndroid(), PorterDuff.Mode.Multiply);
                ((SwitchCompat)Control).ThumbDrawable.SetColorFilter(_falseColor.ToAndroid(), PorterDuff.Mode.Multiply);
            }
        }

        /// <summary>
        /// Uses the same API-level check as OnAttached, because the handler was never added below
        /// level 16.
        /// </summary>
        protected override void OnDetached()
        {
            // Only for >= Android 4
            if ((int)Build.VERSION.SdkInt >= 16)
            {
                ((SwitchCompat)Control).CheckedChange -= OnCheckedChange;
            }
        }
    }
}
