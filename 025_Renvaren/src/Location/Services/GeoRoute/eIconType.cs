using System;

namespace Renvaren.Location.Services.GeoRoute
{
    /// <summary>
    /// Type of icon of a route step.
    /// </summary>
    public enum eIconType
    {
        /// <summary>
        /// None is 0, the value of an unset icon.
        /// </summary>
        None = 0,
        Airline = 1,
        Auto = 2,
        Bus = 3,
        Ferry = 4,
        Train = 5,
        Walk = 6,
        Other = 7
    }
}
