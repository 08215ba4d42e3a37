using System;

namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// Delegate for handling of sensor movement
    /// </summary>
    /// <param name="rotationsPerSecond">angular speed</param>
    /// <param name="radialDelta">angle difference</param>
    internal delegate void NavSensorMoveHandler(double rotationsPerSecond, double radialDelta);
}
