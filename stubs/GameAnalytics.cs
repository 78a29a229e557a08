// Stand-in for the GameAnalytics SDK: it only keeps and logs that it was started.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static bool Initialized;

        public static void Initialize()
        {
            UnityEngine.Debug.Log("GameAnalytics stand-in: initialized");
            Initialized = true;
        }
    }
}
