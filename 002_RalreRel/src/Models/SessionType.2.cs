using System;

namespace RalreRel.Models
{
    /// <summary>
    /// Type of Session
    /// </summary>
    public enum SessionType { Training, Competition }
}
