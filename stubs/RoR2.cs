//Stand-in for Risk of Rain 2: its body catalog, skins, unlockables and languages, as plain data
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2;

public struct ResourceAvailability
{
    private bool available;
    private Action onAvailable;

    public void MakeAvailable()
    {
        available = true;
        onAvailable?.Invoke();
    }

    public void CallWhenAvailable(Action callback)
    {
        if (available)
        {
            callback();
            return;
        }
        onAvailable += callback;
    }
}

public enum BodyIndex { }

public static class BodyCatalog
{
    public static ResourceAvailability availability;
    public static SkinDef[][] skins;
    private static GameObject[] bodyPrefabs;

    //The game's side
    public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
    {
        bodyPrefabs = newBodyPrefabs;
        skins = new SkinDef[newBodyPrefabs.Length][];
    }

    public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(bodyPrefab => bodyPrefab.name == bodyName);

    public static BodyIndex FindBodyIndex(GameObject bodyObject) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyObject);
}

public class ModelLocator : MonoBehaviour
{
    public Transform modelTransform;
}

public class ModelSkinController : MonoBehaviour
{
    public SkinDef[] skins;
}

public class CharacterModel
{
    public struct RendererInfo
    {
        public Renderer renderer;
        public Material defaultMaterial;
        public ShadowCastingMode defaultShadowCastingMode;
        public bool ignoreOverlays;
    }
}

public class SkinDef : ScriptableObject
{
    public Sprite icon;
    public string nameToken;
    public GameObject rootObject;
    public SkinDef[] baseSkins;
    public UnlockableDef unlockableDef;
    public GameObjectActivation[] gameObjectActivations;
    public CharacterModel.RendererInfo[] rendererInfos;
    public MeshReplacement[] meshReplacements;
    public MinionSkinReplacement[] minionSkinReplacements;
    public ProjectileGhostReplacement[] projectileGhostReplacements;

    //The game bakes the skin here
    private void Awake() { }

    public struct GameObjectActivation { }

    public struct MeshReplacement
    {
        public Renderer renderer;
        public Mesh mesh;
    }

    public struct MinionSkinReplacement { }

    public struct ProjectileGhostReplacement { }
}

public class UnlockableDef : ScriptableObject
{
    public string cachedName;
}

public class Language(string name)
{
    public readonly string name = name;
    private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

    //The game reads the language's files here
    public void LoadStrings() { }

    public void SetStringByToken(string token, string localizedString) => stringsByToken[token] = localizedString;

    public string GetLocalizedStringByToken(string token) => stringsByToken.GetValueOrDefault(token, token);
}
