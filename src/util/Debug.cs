/*
 * Holds build switches. The derived flags are computed from debug once, when the class
 * initialises, so changing debug at run time leaves them as they were.
 */
namespace weltator.util
{
    public static class Debug
    {
        public static bool debug = false;

        public static bool show_full_screen = !debug;
        public static bool show_vice_screen = !debug;
        public static bool auto_login = debug && false;
        public static bool psw_ignore = debug;
        public static bool mock_scale = debug && false;
    }
}
