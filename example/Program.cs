// Example host: does BepInEx's and the game's part (see README.md) and prints what the plug-in did.
using System;
using System.Linq;
using BepInEx;
using CustomModeLoader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

foreach (string shaderName in args.Skip(1))
{
    new Shader(shaderName);
}
// The first argument is the folder the bundles are read from, and it must be set before
// InitializeAssetManager loads them.
Paths.PluginPath = args[0];
Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// Initialising the asset manager loads the bundles, which fills loadedgamemodes and the
// umWKdatabase database printed next.
CL_AssetManager.InitializeAssetManager();
Console.WriteLine("modes: " + string.Join(", ", Plugin.loadedgamemodes.Select(mode => mode.name)));
Console.WriteLine("levels in umWKdatabase: " + string.Join(", ", CL_AssetManager.GetDatabase("umWKdatabase").levelAssets.Select(level => level.levelName)));
Console.WriteLine("materials: " + string.Join(", ", Resources.FindObjectsOfTypeAll<Material>().Select(material => material.name + " on " + material.shader.name)));

// Building the main menu scene adds the custom tab whose content is read below.
MainMenuScene.Load();
Transform content = GameObject.Find(MainMenuScene.CustomTab + "/Viewport/Content").transform;
Console.WriteLine("banner: " + content.GetComponentInChildren<TMP_Text>().text);
// After the game's hidden entry and the banner come the columns.
foreach (Transform column in content.Cast<Transform>().Skip(2))
{
    Console.WriteLine("column: " + string.Join(", ", column.Cast<Transform>().Where(button => button.gameObject.activeSelf)
        .Select(button => button.GetComponent<Image>().enabled ? button.GetComponent<UI_Gamemode_Button>().gamemode.name : "(filler)")));
}
Console.WriteLine("content width: " + content.GetComponent<RectTransform>().rect.width);

// Only the component is destroyed; its BepInEx_Manager object stays among the live objects.
Object.Destroy(plugin);
