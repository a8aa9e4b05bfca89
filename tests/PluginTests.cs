/*
 * Tests the plugin through Host against the stub game. They check the skin's English and Russian
 * names, the skin that LoaderBody gains once the body catalog becomes available, and a logged
 * warning with nothing added when the body, a component or enough renderers are missing. Each
 * Host.AddPlugin call resets the catalog's availability and body prefabs.
 * ContentManager.unlockableDefs and the Addressables assets are static, so they carry over from
 * test to test; xUnit runs one class's tests one at a time, so the tests never overlap.
 */
using System;
using System.IO;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Xunit;

public class PluginTests
{
    [Fact]
    public void SkinName_IsRussianForRuInAnyCase()
    {
        // There is no MakeAvailable call here, so the names are in place while the catalog is
        // still unavailable. The stub's LoadStrings adds no strings, so these come from the
        // plugin.
        Host.AddPlugin();
        string token = "SOLLEVIA_SKIN_NEW_SKIN_DEFINITION_NAME";

        Assert.Equal("PootisVilian", Host.LoadLanguage("en").GetLocalizedStringByToken(token));
        // "RU" in capitals still finds the Russian string, so the language name is matched without
        // regard to case.
        Assert.Equal("Качок из tf2", Host.LoadLanguage("RU").GetLocalizedStringByToken(token));
    }

    [Fact]
    public void Skin_IsAddedToLoaderBodyOnceTheCatalogIsAvailable()
    {
        // The plugin has to find this unlockable by its cachedName. A nameless one is put ahead of
        // it, so a match by position would pick the wrong one.
        UnlockableDef gigus = ScriptableObject.CreateInstance<UnlockableDef>();
        gigus.cachedName = "Gigus";
        ContentManager.unlockableDefs = new[] { ScriptableObject.CreateInstance<UnlockableDef>(), gigus };
        GameObject model = Host.AddPlugin();
        // Before availability only the default skin is there, so the plugin's work waits for the
        // catalog's callback.
        Assert.Single(model.GetComponent<ModelSkinController>().skins);
        BodyCatalog.availability.MakeAvailable();

        // LoaderBody is the second prefab given to SetBodyPrefabs, so its BodyIndex is 1.
        SkinDef[] skins = BodyCatalog.skins[1];
        // The catalog and the controller hold one and the same array, with the default skin first
        // and the plugin's skin second.
        Assert.Same(model.GetComponent<ModelSkinController>().skins, skins);
        SkinDef skin = skins[1];
        Assert.Equal(("New Skin Definition", "SOLLEVIA_SKIN_NEW_SKIN_DEFINITION_NAME", "New Skin DefinitionIcon"), (skin.name, skin.nameToken, skin.icon.name));
        // The new skin builds on the default skin, applies to the model, and is locked behind the
        // unlockable named Gigus.
        Assert.Equal((model, skins[0], gigus), (skin.rootObject, Assert.Single(skin.baseSkins), skin.unlockableDef));
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
        CharacterModel.RendererInfo rendererInfo = Assert.Single(skin.rendererInfos);
        Shader hgStandard = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
        // There is one renderer info, for the first renderer. Its material uses the very Shader
        // instance that Host registered under the HGStandard key.
        Assert.Equal(("New Material 1", hgStandard, ShadowCastingMode.On, renderers[0]), (rendererInfo.defaultMaterial.name, rendererInfo.defaultMaterial.shader, rendererInfo.defaultShadowCastingMode, rendererInfo.renderer));
        Assert.Equal(renderers, Array.ConvertAll(skin.meshReplacements, meshReplacement => meshReplacement.renderer));
        // There is one mesh replacement for each of the three renderers, in order, and only the
        // first one has a mesh. This is why the two-renderer case below fails.
        Assert.Equal(new[] { "Soldier.001_Low", null, null }, Array.ConvertAll(skin.meshReplacements, meshReplacement => meshReplacement.mesh?.name));
    }

    /// <summary>
    /// Each row breaks one thing. The first names both prefabs CommandoBody, so no LoaderBody
    /// exists; the next two drop one component each; the last leaves only two renderers.
    /// </summary>
    [Theory]
    [InlineData("CommandoBody", true, true, 3, "\"LoaderBody\" doesn't exist")]
    [InlineData("LoaderBody", false, true, 3, "\"ModelLocator\" component")]
    [InlineData("LoaderBody", true, false, 3, "\"ModelSkinController\" component")]
    [InlineData("LoaderBody", true, true, 2, "Field causing issue: Mesh Replacements")]
    public void Failure_IsLoggedAndNoSkinIsAdded(string bodyName, bool withModelLocator, bool withSkinController, int rendererCount, string reason)
    {
        StringWriter log = new StringWriter();
        // The plugin's logger writes to Console, so the output is captured here to be searched.
        Console.SetOut(log);
        Host.AddPlugin(bodyName, withModelLocator, withSkinController, rendererCount);
        BodyCatalog.availability.MakeAvailable();

        Assert.Contains("[Warning:Loader_PootisVilian_Skin] Failed to add \"New Skin Definition\" skin", log.ToString());
        Assert.Contains(reason, log.ToString());
        // Every catalog entry is still the null that SetBodyPrefabs started with, so a failure
        // adds no skin anywhere.
        Assert.All(BodyCatalog.skins, Assert.Null);
    }
}
