/*
 * Maps eight compass directions to degrees in 45-degree steps clockwise from East at 0; Unknown is
 * -1.
 */
namespace Renvaren.Location.Services.GeoRoute
{
    /// <summary>
    /// Compass direction in degrees.
    /// </summary>
    public enum eCompassDirection
    {
        Unknown = -1,
        East = 0,
        SouthEast = 45,
        South = 90,
        SouthWest = 135,
        West = 180,
        NorthWest = 225,
        North = 270,
        NorthEast = 315
    }
}
