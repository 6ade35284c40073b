/*
 * A BepInEx plugin that loads asset bundles from the plugin folder and shows their game modes in
 * the main menu's Custom tab. A Harmony postfix on the asset manager's initialization calls
 * Loadbundles. That method loads each new bundle, collects its M_Gamemode assets into a shared
 * static list, rebinds material shaders to the game's existing ones, and registers any level
 * prefabs in a separate asset database. Each time the Main-Menu scene loads, onceSceneLoads reads
 * that shared list and builds rows of mode buttons by cloning the Endless Variant tab's UI.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

//@formatter:off
//Re: the formatter, there are too many unnecessary line breaks

namespace CustomModeLoader
{
    [BepInPlugin("um.wk.custommodeloader", "CustomModeLoader", "0.9.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Reassigned for every GameObject in a bundle, so after loading it holds whatever the last
        /// GetComponent call returned, which can be null.
        /// </summary>
        public static M_Level mlevelcomponent;
        public static List<AssetBundle> loadedbundles = new();
        /// <summary>
        /// Full paths of bundles already loaded, so that a repeated Loadbundles call skips them.
        /// </summary>
        public static List<string> loadedbundlenames = new();
        public static List<M_Gamemode> loadedgamemodes = new();
        public static ManualLogSource Log;

        /// <summary>
        /// Makes the content width be logged only on the first Main-Menu load handled by this
        /// instance.
        /// </summary>
        public bool firstpasslog = false;

        public void Awake()
        {
            Log = Logger;
            Log.LogInfo("awoken");
            // Applies every Harmony patch in this assembly, including the asset manager postfix
            // below.
            new Harmony("um.wk.custommodeloader").PatchAll();

            // Paired with the unsubscribe in OnDestroy, so the handler does not outlive the
            // plugin.
            SceneManager.sceneLoaded += onceSceneLoads;
        }
        public void OnDestroy()
        {
            SceneManager.sceneLoaded -= onceSceneLoads;
        }

        public static void Loadbundles()
        {
            // Snapshot of the shaders in memory before this call loads any bundle; later it tells
            // the game's shaders apart from ones that came in with bundles.
            List<Shader> AllShadersObj = Resources.FindObjectsOfTypeAll<Shader>().ToList();
            // Every file under the plugins folder at any depth, so the extension check below does
            // the filtering.
            string[] AllBundlePaths = Directory.GetFiles(Paths.PluginPath, "*", SearchOption.AllDirectories);

            // The custom database is created once and then reused, so levels from later calls go
            // into the same database.
            if (CL_AssetManager.GetDatabase("umWKdatabase") == null)
            {
                // the AM exists at this point
                CL_AssetManager.AddNewDatabase("umWKdatabase", ScriptableObject.CreateInstance<WKAssetDatabase>());
            }

            foreach (string bundlepath in AllBundlePaths)
            {

                // Only files with no extension, a bare "." or ".bundle" are tried; for example
                // "modes.bundle" is loaded and "Plugin.dll" is skipped.
                if (
                Path.GetExtension(bundlepath) != "" &&
                Path.GetExtension(bundlepath) != "." &&
                Path.GetExtension(bundlepath) != ".bundle" &&
                !(Path.GetExtension(bundlepath) is null))
                {

                    continue;
                }
                if (loadedbundlenames.Contains(bundlepath)) // if it already loaded
                {
                    continue;
                }

                Log.LogInfo("found " + bundlepath);
                // If loading fails the path is not recorded, so the same file is tried again on
                // the next call.
                AssetBundle loadedbundle = AssetBundle.LoadFromFile(bundlepath);

                if (loadedbundle != null)
                {
                    Log.LogInfo($"loaded {bundlepath}, yay");

                    loadedbundlenames.Add(bundlepath);
                    loadedbundles.Add(loadedbundle);

                    List<UnityEngine.Object> loadedBundleObjects = loadedbundle.LoadAllAssets().ToList();

                    List<Material> loadedBundleMaterials = loadedBundleObjects.OfType<Material>().ToList();
                    List<GameObject> loadedBundleGOs = loadedBundleObjects.OfType<GameObject>().ToList();

                    loadedgamemodes.AddRange(loadedBundleObjects.OfType<M_Gamemode>());
                    foreach (GameObject go in loadedBundleGOs)
                    {
                        foreach (Renderer render in go.GetComponentsInChildren<Renderer>(true))
                        {
                            foreach (Material mat in render.sharedMaterials)
                            {
                                if (mat == null)
                                    continue;

                                loadedBundleMaterials.Add(mat);
                            }
                        }
                    }

                    // Scans every material in memory, not only this bundle's, and rebinds any
                    // whose shader is missing from the snapshot to the game shader of the same
                    // name.
                    foreach (Material bundlematerial in Resources.FindObjectsOfTypeAll<Material>())
                    {
                        if (bundlematerial == null || bundlematerial.shader == null)
                            continue;

                        if (AllShadersObj.Contains(bundlematerial.shader))
                            continue;

                        // Drops a trailing underscore and one digit, so "Lit_2" is matched against
                        // a game shader named "Lit"; a two-digit suffix such as "_12" is left in
                        // place.
                        string incomingshadername = Regex.Replace(bundlematerial.shader.name, "_[0-9]$", "");
                        for (int index = 0; index < AllShadersObj.Count; index++)
                        {
                            if (incomingshadername == AllShadersObj[index].name) // if we have it, do stuff
                            {
                                bundlematerial.shader = AllShadersObj[index];
                                // The first shader with a matching name wins.
                                break;
                            }
                        }
                    }

                    foreach (GameObject levelGo in loadedBundleGOs)
                    {

                        mlevelcomponent = levelGo.GetComponent<M_Level>();
                        if (mlevelcomponent == null)
                            continue;

                        string levelname = mlevelcomponent.levelName;

                        // A level whose name the asset manager already knows is skipped, so a
                        // level that appears in more than one bundle is registered only once.
                        if (CL_AssetManager.GetLevelAsset(levelname, "") == null && levelname != null)
                        {
                            Log.LogInfo("level named " + levelname + " has been found in loaded bundles");
                            M_Level.LevelAssetHolder lah = M_Level.LevelAssetHolder.GetNewHolderFromLevel(mlevelcomponent);
                            // Gives the holder an empty Addressables reference.
                            lah.levelAssetReference = new AssetReferenceGameObject("");
                            CL_AssetManager.GetDatabase("umWKdatabase").levelAssets.Add(lah);

                        }
                        
                    }
                    // Runs after each bundle, so the asset manager's database list picks up the
                    // levels added for it.
                    CL_AssetManager.RefreshDatabaseList();
                }
            }
        }

        public void onceSceneLoads(Scene scene, LoadSceneMode loadMode)
        {
            if (scene.name == "Main-Menu")
            {
                // Turns on the Custom tab's button.
                if (GameObject.Find("Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/Tabs/Tab Buttons/ModeButton_Custom").transform != null)
                {
                    GameObject.Find("Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/Tabs/Tab Buttons/ModeButton_Custom").SetActive(true);
                }

                Transform PlayPane_Custom_GameObjectHolder = GameObject.Find("Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/Tab Objects/Play Pane - Scroll View Tab - Custom/Viewport/Content").transform;
                Transform Mode_Template = GameObject.Find("Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/Tab Objects/Play Pane - Scroll View Tab - Endless Variant/Viewport/Content/Other Endless/Mode Selection Button - Silos").transform;
                Transform Play_Custom_Tab = GameObject.Find("Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/Tab Objects/Play Pane - Scroll View Tab - Custom").transform;
                Transform ScrollHolder_Template = GameObject.Find("Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/Tab Objects/Play Pane - Scroll View Tab - Endless Variant/Scroll Holder").transform;
                Transform ModeBanner_Template = GameObject.Find("Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/Tab Objects/Play Pane - Scroll View Tab - Endless Variant/Viewport/Content/Mode - Major Section Break - Endless").transform;

                // Hides everything already in the Custom tab before the generated banner and rows
                // are added.
                foreach (Transform child in PlayPane_Custom_GameObjectHolder)
                {
                    child.gameObject.SetActive(false);
                }

                if (PlayPane_Custom_GameObjectHolder == null || Mode_Template == null)
                {
                    return;
                }

                // Replaces the Custom tab's scroll holder with a copy of the Endless Variant one,
                // whose arrow buttons are then wired to the Custom tab's own scroll controller.
                GameObject.Destroy(GameObject.Find("Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/Tab Objects/Play Pane - Scroll View Tab - Custom/Scroll Holder").transform.gameObject);

                Transform scrollHolder = Transform.Instantiate(ScrollHolder_Template, Play_Custom_Tab);
                UI_ScrollController customScrollController = Play_Custom_Tab.GetComponent<UI_ScrollController>();
                scrollHolder.Find("Scroll Right Button").GetComponent<Button>().onClick.AddListener(customScrollController.ScrollToNextPage);
                scrollHolder.Find("Scroll Left Button").GetComponent<Button>().onClick.AddListener(customScrollController.ScrollToPreviousPage);

                Transform banner = Transform.Instantiate(ModeBanner_Template, PlayPane_Custom_GameObjectHolder);
                banner.GetComponentInChildren<TMP_Text>().text = "CUSTOM";
                int i = 0;
                Transform next = null;
                foreach (M_Gamemode mode in loadedgamemodes)
                {

                    // Every third mode starts a new row cloned from the template button's parent;
                    // the cloned row's children are hidden so that only new buttons show. For
                    // example, 7 modes start rows at i = 0, 3 and 6.
                    if (i % 3 == 0)
                    {
                        next = Transform.Instantiate(Mode_Template.parent, PlayPane_Custom_GameObjectHolder);
                        foreach (Transform child in next)
                        {
                            child.gameObject.SetActive(false);
                        }
                    }

                    Transform modeButton = Transform.Instantiate(Mode_Template, next);
                    modeButton.GetComponent<UI_Gamemode_Button>().gamemode = mode;

                    i++;
                }
                // A remainder of 2 means the last row holds two buttons, so an invisible,
                // unclickable filler is added as a third. With 5 modes one filler is added; with 4
                // modes (remainder 1) none is.
                if (i % 3 == 2)
                {
                    Transform fillerButton = Transform.Instantiate(Mode_Template, next);
                    foreach (Transform child in fillerButton)
                    {
                        child.gameObject.SetActive(false);
                    }
                    fillerButton.GetComponent<Image>().enabled = false;
                    fillerButton.GetComponent<Button>().enabled = false;
                    fillerButton.GetComponent<Shadow>().enabled = false;
                }
                // The width is the number of rows, rounded up by (i + 2) / 3, times 340 plus 257.
                // For example, 7 modes gives 3 * 340 + 257 = 1277, and 0 modes gives 257.
                PlayPane_Custom_GameObjectHolder.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (i + 2) / 3 * 340 + 257);

                // Forces the canvas layout to be recalculated now, using the new children and
                // width.
                Canvas.ForceUpdateCanvases();
                if (!firstpasslog)
                {
                    Log.LogInfo($"content width is {(i + 2) / 3 * 340 + 257}");
                    firstpasslog = true;
                }
            }
        }
    }

    /// <summary>
    /// As a postfix, the bundle loading runs after InitializeAssetManager, when the asset manager
    /// it registers levels with already exists.
    /// </summary>
    [HarmonyPatch(typeof(CL_AssetManager), "InitializeAssetManager")]
    public class CustomModeLoaderPatches
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            Plugin.Loadbundles();
        }
    }
}
