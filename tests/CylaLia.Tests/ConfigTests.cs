/*
 * Checks that ConfigReader stores a key in the config file beside the program: an unknown key
 * reads as an empty string, a second SetValue replaces the first value, and a new reader sees the
 * stored value.
 */
using System;
using System.IO;
using CylaLia.Tools.Config;
using Xunit;

namespace CylaLia.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ConfigReaderWritesAndReadsAppConfigBesideTheProgram()
        {
            var reader = new ConfigReader();
            // The GUID suffix makes the key new on every run, because stored values stay in the
            // file between runs.
            string key = "testKey" + Guid.NewGuid().ToString("N");

            Assert.False(reader.ContainsKey(key));
            Assert.Equal("", reader.ReadValue(key));

            reader.SetValue(key, "first");
            reader.SetValue(key, "second");

            Assert.True(reader.ContainsKey(key));
            Assert.Equal("second", new ConfigReader().ReadValue(key));
            Assert.Contains(key, File.ReadAllText(reader.ConfigPath));
        }
    }
}
