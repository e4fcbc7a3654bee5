/*
 * Constant identity strings passed to the BepInPlugin attribute.
 */
namespace FTKtest
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "FTKtest";
        public const string PLUGIN_NAME = "FTKtest";
        public const string PLUGIN_VERSION = "0.1.0";
    }
}
