using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace MithrilMine.Functions
{
    /// <summary>
    /// An asset bundle carries its own copies of the game's shaders. When the game's start scene
    /// wakes, each remembered object's materials get the game's loaded shader of the same name;
    /// a material whose shader the game lacks keeps its own.
    /// </summary>
    [HarmonyPatch]
    public static class ShaderReplacer
    {
        private static readonly List<GameObject> _objects = new();

        public static void Replace(GameObject gameObject) => _objects.Add(gameObject);

        [HarmonyPostfix, HarmonyPatch(typeof(FejdStartup), "Awake")]
        private static void FejdStartupAwake_Postfix()
        {
            Shader[] shaders = Resources.FindObjectsOfTypeAll<Shader>();
            foreach (Material material in _objects
                .SelectMany(gameObject => gameObject.GetComponentsInChildren<Renderer>(true))
                .SelectMany(renderer => renderer.sharedMaterials))
            {
                Shader gameShader = shaders.FirstOrDefault(shader => shader.name == material.shader.name && shader != material.shader);
                if (gameShader != null) material.shader = gameShader;
            }
        }
    }
}
