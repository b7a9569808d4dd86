using System;
using System.Text;
using UnityEngine;

namespace Handelabra
{
    /// <summary>
    /// What this build is: where it runs, which store sells it and what kind of build it is.
    /// </summary>
    public static class BuildInfo
    {
        public static string Platform
        {
            get
            {
                return Application.platform.ToString();
            }
        }

        public static string Store
        {
            get
            {
                return "Steam";
            }
        }

        public static string BuildType
        {
            get
            {
                return IsBeta ? "Beta" : (IsProduction ? "Production" : "Development");
            }
        }

        public static bool IsProduction
        {
            get
            {
                return true;
            }
        }

        public static bool IsBeta
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Lines describing the build and the machine, for logs and support; detailed adds the
        /// runtime and machine size.
        /// </summary>
        public static string GetSystemInformationText(bool detailed)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Version: " + CurrentBundleVersion.version + " (" + CurrentBundleVersion.versionCode + ")");
            text.AppendLine("Build: " + BuildType + ", " + Platform + ", " + Store);
            text.AppendLine("OS: " + Environment.OSVersion);
            if (detailed)
            {
                text.AppendLine("Runtime: " + Environment.Version);
                text.AppendLine("Processors: " + Environment.ProcessorCount);
                text.AppendLine("64-bit: " + Environment.Is64BitProcess);
            }
            return text.ToString();
        }
    }
}
