using RalreRel.Models.SportParams;
using System;

namespace RalreRel.Models
{
    /// <summary>
    /// Type of Location
    /// (according to backend values)
    /// </summary>
    public enum LocationType
    {
        /// <summary>
        /// Member names follow the backend values, so renaming or reordering them breaks the
        /// mapping.
        /// </summary>
        Town,
        County,
        Region
    }
}
