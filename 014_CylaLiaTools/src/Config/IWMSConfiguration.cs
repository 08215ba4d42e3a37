/*
 * Abstracts reading, checking and writing string configuration values by key.
 */
namespace CylaLia.Tools.Config
{
    public interface IWMSConfiguration
    {
        bool ContainsKey(string key);

        string ReadValue(string key);

        void SetValue(string key, string value);

        string ConfigPath { get; }
    }
}
