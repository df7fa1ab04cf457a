/*
 * Tests that Utility.SetCurrentLanguage reads the UICulture value under the current user's
 * BaseRegistryPath key, applies it to the thread cultures and returns its upper-case two-letter
 * name, and that it stores and uses the default when the value is absent. The constructor saves
 * and removes any stored value so each test starts without one, and Dispose puts it back and
 * resets the thread and default cultures.
 */
using System;
using System.Globalization;
using System.Threading;
using CortexTools3;
using Microsoft.Win32;
using ResourceLibrary.Brand.Properties;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The thread cultures are process-wide defaults too, so these tests run apart from the others.
    /// </summary>
    [CollectionDefinition("Cultures", DisableParallelization = true)]
    public class CulturesCollection
    {
    }

    /// <summary>
    /// Utility.SetCurrentLanguage: the language stored under HKCU\BaseRegistryPath at startup.
    /// </summary>
    [Collection("Cultures")]
    public class StartupLanguageTests : IDisposable
    {
        /// <summary>
        /// The value found before the test, or null if there was none, kept so Dispose can restore
        /// it.
        /// </summary>
        private readonly object storedLanguage;
        /// <summary>
        /// Captured at construction, before the test changes anything, so Dispose can give the
        /// thread back its own cultures.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

        public StartupLanguageTests()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Resources.BaseRegistryPath))
            {
                storedLanguage = key.GetValue("UICulture");
                // Passing false avoids an exception when the value is absent.
                key.DeleteValue("UICulture", false);
            }
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Resources.BaseRegistryPath))
            {
                // Removes whatever the test wrote first, so when there was no original value the
                // key is left without one.
                key.DeleteValue("UICulture", false);
                if (storedLanguage != null)
                {
                    key.SetValue("UICulture", storedLanguage);
                }
            }

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            // Null clears the defaults for new threads, which SetCurrentLanguage changes as the
            // first test checks.
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
        }

        [Fact]
        public void StoredLanguageBecomesTheCulturesAndGivesItsTwoLetterCaps()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Resources.BaseRegistryPath))
            {
                key.SetValue("UICulture", "de-DE");
            }

            Assert.Equal("DE", Utility.SetCurrentLanguage());
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
            Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentUICulture.Name);
        }

        [Fact]
        public void KeyWithoutLanguageStoresAndUsesTheDefault()
        {
            // The expected "EN" holds only while Resources.DefaultLanguageName is an English
            // culture.
            Assert.Equal("EN", Utility.SetCurrentLanguage());
            Assert.Equal(Resources.DefaultLanguageName, Thread.CurrentThread.CurrentUICulture.Name);
            using (var key = Registry.CurrentUser.OpenSubKey(Resources.BaseRegistryPath))
            {
                Assert.Equal(Resources.DefaultLanguageName, key.GetValue("UICulture"));
            }
        }
    }
}
