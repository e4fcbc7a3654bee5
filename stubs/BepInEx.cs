// Stand-in for the BepInEx mod loader: the plugin attribute and a base class whose Logger writes lines out.
using System;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }

    public class BaseUnityPlugin
    {
        protected static class Logger
        {
            public static void LogInfo(object data) => Console.WriteLine(data);
        }
    }
}
