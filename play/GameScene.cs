// Scene 1, the game.
using UnityEngine;
using static Build;

public static class GameScene
{
    public static void BuildPrefabs()
    {
    }

    public static void Load(World world)
    {
        Obj("GameSetup", tag: "GameSetup");
    }
}
