/*
 * Contract for objects that carry sport parameter data as string-keyed properties and attached
 * files.
 */
using System.Collections.Generic;
using RalreRel.Models.SportParams;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace RalreRel.Models
{
    public interface ISportParamPropertyContainer
    {
        Dictionary<string, string> properties { get; set; }
        Dictionary<string, string> attached_files { get; set; }
    }
}
