// Stand-in for the Unity engine: the integer Random.Range that the game and the plugin call.
namespace UnityEngine;

public class Random
{
    public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
}
