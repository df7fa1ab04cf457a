// Stand-in for the Aspen reader device layer: no reader hardware here. The readers are those
// listed in devices.txt beside the program, one "ModelName;DeviceName;CommMode" a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aspen.Mvvm.Domain
{
    /// <summary>
    /// Keeps the collected readers.
    /// </summary>
    public static class CodeDeviceFactory
    {
        private static Dictionary<string, CodeDevice> deviceCollection;

        /// <summary>
        /// Gets the collected readers keyed by DeviceInfo; read from devices.txt on first use.
        /// </summary>
        public static Dictionary<string, CodeDevice> GetDeviceCollection
        {
            get
            {
                if (deviceCollection == null)
                {
                    deviceCollection = new Dictionary<string, CodeDevice>();
                    ReadDevicesFile();
                }

                return deviceCollection;
            }
        }

        /// <summary>
        /// Brings the collection in line with devices.txt: unlisted keys leave, new readers join,
        /// readers already collected stay as they are. Bad lines and repeated keys are skipped;
        /// with no file there is no reader.
        /// </summary>
        internal static void ReadDevicesFile()
        {
            var listed = new Dictionary<string, CodeDevice>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt");
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] fields = line.Split(';');
                    if (fields.Length != 3)
                    {
                        continue;
                    }

                    string modeName = Enum.GetNames(typeof(CommMode)).FirstOrDefault(name => string.Equals(name, fields[2].Trim(), StringComparison.OrdinalIgnoreCase));
                    var device = new CodeDevice { ModelName = fields[0].Trim(), DeviceName = fields[1].Trim() };
                    if (modeName == null || device.ModelName.Length == 0 || listed.ContainsKey(device.DeviceInfo))
                    {
                        continue;
                    }

                    device.ActualCommMode = (CommMode)Enum.Parse(typeof(CommMode), modeName);
                    listed.Add(device.DeviceInfo, device);
                }
            }

            var collection = GetDeviceCollection;
            foreach (string key in collection.Keys.Where(key => !listed.ContainsKey(key)).ToList())
            {
                collection.Remove(key);
            }

            foreach (var entry in listed.Where(entry => !collection.ContainsKey(entry.Key)))
            {
                collection.Add(entry.Key, entry.Value);
            }
        }
    }
}
