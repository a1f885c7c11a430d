/*
 * Defines two constraints that limit a date and hour choice to the future or the past.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using RalreRel.Models;
using Xamarin.Auth;
using RalreRel.Services;
using RalreRel.Helpers;

namespace RalreRel.Helpers
{
    public enum DateAndHourTimeConstraint
    {
        FutureDate,
        PastDate,
    }
}
