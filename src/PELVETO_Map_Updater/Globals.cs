/*
 * Process-wide counter of running downloads, with a limit value beside it.
 */
namespace QuanoFen
{
    public static class Globals
    {
        public static int ActiveDownloadCount = 0;
        public static int ActiveDownloadLimit = 2;
    }
}
