#:project ../src/FTKtest.csproj
#:property PublishAot=false
// The start: does the mod loader's part, creating the plugin and calling its private Awake, which installs its hooks.
using System.Reflection;

typeof(FTKtest.Plugin).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new FTKtest.Plugin(), null);
