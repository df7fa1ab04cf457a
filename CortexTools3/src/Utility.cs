/*
 * Reads the UI language name from a per-user registry key and applies it as the culture of the
 * current thread and as the default for new threads. It returns the first two letters of that name
 * in upper case. A missing value is written back as the default language, so later reads find it.
 */
using Microsoft.Win32;
using ResourceLibrary.Brand.Properties;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;



namespace CortexTools3
{
    static class Utility
    {
        private static readonly string locationLanguage = Resources.BaseRegistryPath;
        /// <summary>
        /// If the key itself is missing, the lookup gives null; the cultures then use the default
        /// language name, and the short name comes from the default descriptor.
        /// </summary>
        public static string SetCurrentLanguage()
        {
            string currentLanguageName = Resources.DefaultLanguageDescriptor;
            string registryLanguageName;
            string shortLanguageName = string.Empty;

            registryLanguageName = Utility.GetRegistryValue("UICulture");

            if (registryLanguageName == null)
            {
                registryLanguageName = Resources.DefaultLanguageName;
            }
            else
            {
                currentLanguageName = registryLanguageName.ToUpper();
            }

            // Names shorter than two characters leave the short name empty; for example, a stored
            // "de-DE" gives "DE".
            if (currentLanguageName.Length >= 2)
            {
                shortLanguageName = currentLanguageName.Substring(0, 2);
            }


            // CultureInfo throws for a name it does not recognise, and nothing here catches that.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(registryLanguageName);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(registryLanguageName);
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(registryLanguageName);
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(registryLanguageName);

            return shortLanguageName;
        }

        private static string GetRegistryValue(string Keyname)
        {
            try
            {
                // Opened read-only, so a missing key yields null without being created, unlike in
                // SetRegistryValue.
                var myLocReg = Registry.CurrentUser.OpenSubKey(locationLanguage);
                if (myLocReg == null)
                {
                    return null;
                }
                var myValue = myLocReg.GetValue(Keyname);
                myLocReg.Close();

                if (myValue != null)
                {
                    return myValue.ToString();
                }

                // if there is no value - store the default language
                if (Keyname == "UICulture")
                {
                    // Only UICulture gets a missing value seeded with the default, and that
                    // default is returned whether or not the write succeeded.
                    SetRegistryValue("UICulture", Resources.DefaultLanguageName, RegistryValueKind.String);

                    // default language name
                    return Resources.DefaultLanguageName;
                }

                return null;
            }
            catch (Exception)
            {
                // Any registry error is reported as null, the same as a missing key.
                return null;
            }
        }

        /// <summary>
        /// CreateSubKey opens the key for writing and creates it if absent; any exception is
        /// returned as false.
        /// </summary>
        private static bool SetRegistryValue(string Keyname, Object value, RegistryValueKind kind)
        {
            try
            {
                // Create or Set subkey
                var myLocReg = Registry.CurrentUser.CreateSubKey(locationLanguage);

                if (myLocReg == null)
                {
                    return false;
                }

                myLocReg.SetValue(Keyname, value, kind);
                myLocReg.Close();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}
