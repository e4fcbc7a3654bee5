// Stand-in for the BepInEx mod loader: the plugin attribute and a base class whose Logger writes lines out.
namespace BepInEx;

public class BepInPlugin(string guid, string name, string version) : System.Attribute;

public class BaseUnityPlugin
{
    protected static class Logger
    {
        public static void LogInfo(object data) => System.Console.WriteLine(data);
    }
}
