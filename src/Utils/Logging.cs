/*
 * Routes the mod's messages to a single BepInEx log source named after the plugin; each helper
 * only picks the log level.
 */
using BepInEx.Logging;

namespace Hunting.Utils;

public static class Logging
{
    private static readonly ManualLogSource HLogger = BepInEx.Logging.Logger.CreateLogSource(Plugin.modName);
    public static void LogDebug(string debug) => HLogger.LogDebug(debug);
    public static void LogError(string error) => HLogger.LogError(error);
    public static void LogInfo(string info) => HLogger.LogInfo(info);
    public static void LogWarning(string warning) => HLogger.LogWarning(warning);
}
