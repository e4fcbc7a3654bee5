#:project ../src/FTKtest.csproj
#:property PublishAot=false
// The start: does the mod loader's part, creating the plugin and calling its private Awake.
using System.Reflection;

typeof(FTKtest.Plugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new FTKtest.Plugin(), null);
Console.WriteLine($"{HarmonyLib.Harmony.GetAllPatchedMethods().Count()} hooks installed");
