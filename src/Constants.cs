/*
 * Shared base URLs, one for function API calls, one for site administration.
 */
namespace PririDor
{
    public static class Constants
    {
        public static string RestUrl = "https://service.example/functionAPI/";
        public static string AdminUrl = "https://service.example/siteadmin/production/";
    }
}
