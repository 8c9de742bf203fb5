namespace PririDor
{
    public static class Constants
    {
        /// <summary>
        /// Base URLs end with a slash, so relative paths append directly.
        /// </summary>
        public static string RestUrl = "http://service.example/functionAPI/";
        public static string AdminUrl = "http://service.example/siteadmin/production/";
    }
}
