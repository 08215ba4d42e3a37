/*
 * Contract for reading, checking and writing string settings by key, plus the settings file's
 * path.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace CylaLia.Configuration
{
    public interface IWMSConfiguration
    {
        bool ContainsKey(string key);
        string ReadValue(string key);
        void SetValue(string key, string value);
        string ConfigPath { get; }
    }
}
