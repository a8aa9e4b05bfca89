//Plays the host's part: the game's content, BepInEx loading the plugin, then the game's catalog and languages
using System;
using System.Linq;
using Loader_PootisVilian_Skin;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

// The controller exists because withSkinController defaults to true. The plugin is already
// created, but it hasn't added its skin yet.
ModelSkinController skinController = Host.AddPlugin().GetComponent<ModelSkinController>();
// This runs the callbacks waiting on the catalog, and one of them adds the skin. Before this call
// the controller holds only the default skin.
BodyCatalog.availability.MakeAvailable();
// The plugin's skin goes after the default skin, so it is the last one.
SkinDef newSkin = skinController.skins[^1];
Material material = newSkin.rendererInfos[0].defaultMaterial;
Console.WriteLine("LoaderBody skins: " + string.Join(", ", skinController.skins.Select(skin => skin.name)));
Console.WriteLine("Material: " + material.name + ", shader: " + material.shader.name);
// Only the first renderer gets a mesh, so the other two print "none".
Console.WriteLine("Meshes: " + string.Join(", ", newSkin.meshReplacements.Select(meshReplacement => meshReplacement.mesh?.name ?? "none")));
// Each call builds a fresh Language and loads its strings. A token with no string comes back as
// the token itself.
Console.WriteLine("Names: " + Host.LoadLanguage("en").GetLocalizedStringByToken(newSkin.nameToken) + ", " + Host.LoadLanguage("ru").GetLocalizedStringByToken(newSkin.nameToken));

/// <summary>
/// Its parameters let a caller break one precondition of the plugin at a time: the body's name, its
/// ModelLocator, its ModelSkinController or the number of renderers.
/// </summary>
public static class Host
{
    //The game's content, then BepInEx creating the plugin; returns LoaderBody's model
    public static GameObject AddPlugin(string bodyName = "LoaderBody", bool withModelLocator = true, bool withSkinController = true, int rendererCount = 3)
    {
        // The shader is registered before the plugin exists, so the plugin's lookup by this key
        // finds this instance.
        Addressables.AddAsset("RoR2/Base/Shaders/HGStandard.shader", new Shader { name = "HGStandard" });
        GameObject model = new GameObject("mdlLoader");
        if (withSkinController)
        {
            SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
            defaultSkin.name = "skinLoaderDefault";
            // The controller starts with one skin, and the plugin later builds on it.
            model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
        }
        for (int i = 0; i < rendererCount; i++)
        {
            // These renderers sit on the model itself. GetComponentsInChildren returns them in the
            // order they were added.
            model.AddComponent<Renderer>();
        }
        GameObject body = new GameObject(bodyName);
        if (withModelLocator)
        {
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
        }
        // Without this reset, a second call after an earlier MakeAvailable would already count as
        // available and would still hold the earlier plugin's callback.
        BodyCatalog.availability = default;
        // CommandoBody takes index 0, so the body gets BodyIndex 1. With bodyName "CommandoBody",
        // no LoaderBody exists.
        BodyCatalog.SetBodyPrefabs(new[] { new GameObject("CommandoBody"), body });
        // AddComponent runs the plugin's constructor, which names its logger from the BepInPlugin
        // attribute, and then its Awake and Start.
        new GameObject("BepInEx_Manager").AddComponent<Loader_PootisVilian_SkinPlugin>();
        return model;
    }

    public static Language LoadLanguage(string languageName)
    {
        Language language = new Language(languageName);
        language.LoadStrings();
        return language;
    }
}
