using System;

namespace Renvaren.Location.Services.Map
{
    /// <summary>
    /// Type of a map.
    /// </summary>
    public enum eMapType
    {
        /// <summary>
        /// Roadmap is 0, the value an unset map type holds.
        /// </summary>
        Roadmap = 0,
        Satellite = 1,
        Hybrid = 2,
        Terrain = 3
    }
}
