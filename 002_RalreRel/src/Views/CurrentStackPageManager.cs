/*
 * Keeps the current page stack and raises StackChanged each time OnStackChanged records a new one;
 * the assembly attribute registers the class with Xamarin.Forms DependencyService.
 */
using System;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Views.CurrentStackPageManager))]
namespace RalreRel.Views
{
    public class CurrentStackPageManager
    {
        public EPageStackType CurrentPageStack { get; private set; }

        public event EventHandler StackChanged;

        public CurrentStackPageManager()
        {
            // Holds __LENGTH__ until OnStackChanged is first called.
            this.CurrentPageStack = EPageStackType.__LENGTH__;
        }

        public void OnStackChanged(EPageStackType parNewStack)
        {
            this.CurrentPageStack = parNewStack;
            this.StackChanged?.Invoke(this, null);
        }
    }
}
