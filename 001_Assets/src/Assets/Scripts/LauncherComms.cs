/*
 * Static holder for a single Send method taking a message string.
 */
namespace Assets.Scripts {
    public static class LauncherComms {
        public static void Send(string message) {
        }
    }
}
