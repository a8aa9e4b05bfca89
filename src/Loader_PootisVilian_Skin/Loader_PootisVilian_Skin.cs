/*
 * Adds one extra skin to the LoaderBody character and swaps its model mesh and material for ones
 * from an asset bundle embedded in the assembly. Start loads the bundle, gives the bundle's
 * material the game's standard shader, and hooks language loading so the skin's name token
 * resolves. When the body catalog becomes available, BodyCatalogInit builds a SkinDef from bundle
 * assets and the body's existing renderers, then appends it to the model's skin list and to the
 * catalog entry. Each skin field is filled inside TryCatchThrow, so a failure is logged with the
 * name of the field that caused it.
 */
using System;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using RoR2.ContentManagement;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using UnityEngine.AddressableAssets;
using System.Linq;
namespace Loader_PootisVilian_Skin;

[BepInPlugin("com.SolleVia.Loader_PootisVilian_Skin", "Loader_PootisVilian_Skin", "1.0.0")]
public class Loader_PootisVilian_SkinPlugin : BaseUnityPlugin
{
    internal static Loader_PootisVilian_SkinPlugin Instance { get; private set; }
    internal static ManualLogSource InstanceLogger => Instance?.Logger;
    /// <summary>
    /// Loaded once in Start; all later asset lookups read from it, so it must be set before
    /// ReplaceShaders or BodyCatalogInit run.
    /// </summary>
    private static AssetBundle assetBundle;
    /// <summary>
    /// Keeps references to the materials whose shader was replaced; the shown code only adds to it.
    /// </summary>
    private static readonly List<Material> materialsWithRoRShader = new List<Material>();

    /// <summary>
    /// Wraps an exception thrown while filling one SkinDef field, with the field's label as its
    /// Message.
    /// </summary>
    private class FieldException : Exception
    {
        public FieldException(String message, Exception innerException) : base(message, innerException) { }
    }

    private void Start()
    {
        Instance = this;

        // Reads the bundle from a resource embedded in this assembly, so no separate file needs to
        // ship beside the DLL.
        using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Loader_PootisVilian_Skin.sollevialoader_pootisvilian_skin"))
        {
            assetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
        }

        // Skin creation is deferred until the body catalog can be queried, because FindBodyPrefab
        // and BodyCatalog.skins are used there.
        BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

        // Detours Language.LoadStrings so the skin's display-name token is set each time a
        // language loads its strings.
        HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);

        // Runs after the bundle is loaded, since LoadMaterialsWithReplacedShader reads from
        // assetBundle.
        ReplaceShaders();
    }

    private static void ReplaceShaders()
    {
        //Shaders that the models are using
        LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
            "Assets/SylaFen/Skin/New Material 1.mat");
    }

    /// <summary>
    /// Loads the shader once through Addressables and blocks until it is ready, then assigns it to
    /// each named bundle material. A path that is missing from the bundle gives a null material,
    /// and setting its shader then throws.
    /// </summary>
    private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
    {
        Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
        foreach (var materialPath in materialPaths)
        {
            Material material = assetBundle.LoadAsset<Material>(materialPath);
            material.shader = shader;
            materialsWithRoRShader.Add(material);
        }
    }

    private static void LanguageLoadStrings(Action<Language> orig, Language self)
    {
        // The original loader runs first so the tokens set below overwrite, rather than get
        // overwritten by, the loaded strings.
        orig(self);
        self.SetStringByToken("SOLLEVIA_SKIN_NEW_SKIN_DEFINITION_NAME", "PootisVilian");
        // Every language gets the default name above. Only a language whose lowercased name is
        // "ru" replaces it with its own text, so "RU" also matches.
        switch (self.name.ToLower())
        {
            case "ru":       // Russian
                self.SetStringByToken("SOLLEVIA_SKIN_NEW_SKIN_DEFINITION_NAME", "Качок из tf2");
                return;
        }
    }

    /// <summary>
    /// Hook body that never calls orig, so while this hook is installed the original SkinDef.Awake
    /// is skipped.
    /// </summary>
    private static void Nothing(Action<SkinDef> orig, SkinDef self)
    {

    }

    private static void BodyCatalogInit()
    {
        MethodInfo skindef_awake = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
        // Installed just before the SkinDef is created, so creating it with
        // ScriptableObject.CreateInstance does not run the original Awake.
        HookEndpointManager.Add(skindef_awake, (Action<Action<SkinDef>, SkinDef>)Nothing);

        AddLoaderBodyNewSkinDefinitionSkin();

        // Removed straight after, so SkinDefs created later run their normal Awake.
        HookEndpointManager.Remove(skindef_awake, (Action<Action<SkinDef>, SkinDef>)Nothing);
    }

    private static void AddLoaderBodyNewSkinDefinitionSkin()
    {
        string bodyName = "LoaderBody";
        string skinName = "New Skin Definition";
        try
        {
            //Get Body
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            // Each missing piece (body, ModelLocator, ModelSkinController) logs a warning and
            // returns without changing the catalog.
            if (!bodyPrefab)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin because \"" + bodyName + "\" doesn't exist");
                return;
            }

            //Get Model Locator
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            if (!modelLocator)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelLocator\" component");
                return;
            }

            //Get Model Skin Controller (with check)
            GameObject modelObject = modelLocator.modelTransform.gameObject;
            ModelSkinController skinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
            if (!skinController)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelSkinController\" component");
                return;
            }
            // The true argument includes inactive renderers. Their order sets which renderers
            // indices 0 to 2 below refer to.
            Renderer[] renderers = modelObject.GetComponentsInChildren<Renderer>(true);

            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();

            TryCatchThrow("Icon", delegate ()
            {
                skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\Loader_PootisVilian_Skin\\Icons\\New Skin DefinitionIcon.png");
            });
            skin.name = skinName;
            skin.nameToken = "SOLLEVIA_SKIN_NEW_SKIN_DEFINITION_NAME";
            skin.rootObject = modelObject;

            TryCatchThrow("Base Skins", delegate ()
            {
                // Uses the body's first existing skin as the base. An empty skins array throws
                // here, and that is reported as "Base Skins".
                skin.baseSkins = new SkinDef[]
                {
                skinController.skins[0]
                };
            });
            // If no unlockable has that cachedName, FirstOrDefault gives null and no exception is
            // raised.
            TryCatchThrow("Unlockable Name", delegate ()
            {
                //change to desired unlockable name
                skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "Gigus");
            });
            TryCatchThrow("Game Object Activations", delegate ()
            {
                skin.gameObjectActivations = new SkinDef.GameObjectActivation[]
                {

                };
            });
            TryCatchThrow("Renderer Infos", delegate ()
            {
                skin.rendererInfos = new CharacterModel.RendererInfo[]
                 {
                 //This is the main part of the skin, changing the meshes and materials
                     new CharacterModel.RendererInfo
                     {
                         // The same bundle material that ReplaceShaders gave the standard shader,
                         // applied to the first renderer.
                         defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SylaFen/Skin/New Material 1.mat"),
                         defaultShadowCastingMode = ShadowCastingMode.On,
                         ignoreOverlays = false,
                         renderer = renderers[0]
                     }
                };
            });
            TryCatchThrow("Mesh Replacements", delegate ()
            {
                // Only renderer 0 gets a new mesh. Entries with a null mesh for renderers 1 and 2
                // fill those indices without changing their meshes.
                skin.meshReplacements = new SkinDef.MeshReplacement[]
                 {
                     new SkinDef.MeshReplacement
                     {
                         mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\Loader_PootisVilian_Skin\\Meshes\\Soldier.001_Low.mesh"), //changing the mesh
                         renderer = renderers[0]
                     },
                     new SkinDef.MeshReplacement
                     {
                         mesh = null,
                         renderer = renderers[1] //not actually changing the mesh at all, but filling the index to avoid exceptions
                     },
                      new SkinDef.MeshReplacement
                     {
                         mesh = null,
                         renderer = renderers[2] //not actually changing the mesh at all, but filling the index to avoid exceptions
                     }
                 };
            });
            TryCatchThrow("Minion Skin Replacements", delegate ()
            {
                skin.minionSkinReplacements = new SkinDef.MinionSkinReplacement[]
                {
            
                };
            });
            TryCatchThrow("Projectile Ghost Replacements", delegate ()
            {
                skin.projectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[]
                {

                };
            });

            // Finally add skin
            Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
            // Array.Resize puts a new, longer array into skinController.skins, so a body with 3
            // skins ends up with 4 and this skin at index 3.
            skinController.skins[skinController.skins.Length - 1] = skin;
            // The catalog entry for the body is pointed at the same resized array, so lookups
            // through BodyCatalog see the new skin too.
            BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
        }
        //One try-catch to catch completely unexpected circumstances
        //Other try-catch to throw and catch custom exception giving the specific field causing issues
        catch (FieldException ex)
        {
            
            // Reached when one of the TryCatchThrow blocks failed; the message names the field and
            // the inner exception holds the original error.
            InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
            InstanceLogger.LogWarning("Field causing issue: " + ex.Message);
            InstanceLogger.LogError(ex.InnerException);
        }
        catch (Exception ex)
        {
            
            InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
            InstanceLogger.LogError(ex);
        }
    }

    /// <summary>
    /// Runs the action at once and synchronously. Any exception is rethrown as a FieldException
    /// labelled with message, which ends the rest of the skin setup.
    /// </summary>
    private static void TryCatchThrow(String message, Action action)
    {
        try
        {
            action?.Invoke();
        }
        catch (Exception e)
        {
           throw new FieldException(message, e);
        }
    }
}
