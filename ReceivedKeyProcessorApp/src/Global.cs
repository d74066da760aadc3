using System;
using System.IO;
using System.Reflection;
using log4net;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Models;

namespace ReceivedKeyProcessorApp
{
    /// <summary>
    /// Application-wide state shared across the app. It is not thread-safe, and its mutable fields
    /// can be replaced from anywhere.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Each read makes sure the folder under local application data exists, then returns the
        /// path to keys.db inside it.
        /// </summary>
        public static string KeysDatabase
        {
            get
            {
                // Store database in AppData to ensure write permissions
                var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ReceivedKeyProcessorApp");
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
                return Path.Combine(appDataPath, "keys.db");
            }
        }

        public static string GetExecutablePath()
        {
            // Returns an empty string when the directory cannot be determined, so callers must
            // handle an empty path.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
        }

        /// <summary>
        /// A single shared instance is created when the class is first touched.
        /// </summary>
        public static Carrier CarrierObject = new Carrier();

        // Static objects
        public static Tier3Payload? Tier3XmlPayload = null; // Used to store XML rip state
        public static MissionPlan? MissionPlan = null; // Used to store the currently active MissionPlan
    }
}
