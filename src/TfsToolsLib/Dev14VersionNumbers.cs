namespace TfsToolsLib
{
    internal static class Dev14VersionNumbers
    {
        /// <summary>
        /// Maps an exact build string to a release label; any other string, including null or a
        /// build with different digits, returns null.
        /// </summary>
        public static string GetVersionName(string version)
        {
            string versionName = null;
            switch (version)
            {
                case "14.0.24720":
                    versionName = "2015.1";
                    break;
                case "14.0.23128":
                    versionName = "2015 RTM";
                    break;
            }
            return versionName;
        }
    }
}
