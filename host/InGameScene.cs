// Part of the host (the start): builds scene "InGameMapview" in code, as Unity's scene file held it (see SCENES.md).
using UnityEngine;
using static SceneBuilder;

public static class InGameScene
{
    public static void Build()
    {
    }
}
