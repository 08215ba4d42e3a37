using System;
using System.Collections.Generic;
using CylaLia.Scales.Events;

namespace CylaLia.Scales
{
    /// <summary>
    /// A settings control for one connection interface: it shows and edits the scale configuration
    /// (a dictionary of the keys in SettingsKeys) and can test it with a reading.
    /// </summary>
    public interface IScaleSettingsControl
    {
        event EventHandler<ScaleReadingEventArgs> TestReading;

        void InitControl(Dictionary<string, string> settings);

        Dictionary<string, string> ScaleConfiguration();

        bool ValidateConfiguration();

        List<string> SettingsKeys { get; }

        ConnectionInterface ConnectionInterface { get; }
    }
}
