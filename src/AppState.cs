/*
 * Holds process-wide licence status that DeviceGuard.EvaluateAtStartup writes and DeviceDebugForm
 * reads; the defaults report demo mode until that evaluation overwrites them.
 */
namespace HS125
{
    internal static class AppState
    {
        internal static bool DEMO { get; set; } = true;
        internal static string DeviceStatus { get; set; } = "DEMO";

        internal static DeviceFingerprint? LoadedFingerprint { get; set; }
        internal static DeviceFingerprint? FileFingerprint { get; set; }

        internal static double? MatchPercent { get; set; }   // 0..100 (podle vážených bodů)
        internal static double? ChangePercent { get; set; }  // 0..100 (podle vážených bodů)
    }
}
