/*
 * Drives the plug-in through the engine stubs: each test gets a new plug-in component, which
 * Dispose destroys, writes text bundles into a fresh temporary folder, then runs
 * CL_AssetManager.InitializeAssetManager or MainMenuScene.Load. Assertions read Plugin's lists,
 * the level databases, the live materials and the menu objects found by path under
 * MainMenuScene.CustomTab. Loaded bundle names and earlier tests' objects remain between tests, so
 * checks filter to this test's folder or reset the lists first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace CustomModeLoader.Tests
{
    // One class, as the plug-in's state is static; each test adds the plug-in as the host does.
    public class PluginTests : IDisposable
    {
        private readonly Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        public void Dispose() => Object.Destroy(plugin);

        /// <summary>
        /// Each call makes a new GUID-named folder under the temp path, so one test never reads
        /// another's bundles.
        /// </summary>
        private static string Folder(params (string name, string text)[] files)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Array.ForEach(files, file => File.WriteAllText(Path.Combine(folder, file.name), file.text));
            return folder;
        }

        [Fact]
        public void InitialisingTheAssetManagerRunsLoadbundles()
        {
            Paths.PluginPath = Folder(("start.bundle", "UnityFS\nM_Gamemode Start"));

            CL_AssetManager.InitializeAssetManager();

            Assert.NotNull(CL_AssetManager.GetDatabase("umWKdatabase"));
            Assert.Contains(Plugin.loadedgamemodes, mode => mode.name == "Start");
        }

        [Fact]
        public void LoadbundlesKeepsModesRepairsShadersAndRegistersNewLevels()
        {
            Shader gameShader = new("Tests/Lit");
            // This database already lists Known Level, so the bundle's copy of that level must not
            // be added again.
            CL_AssetManager.AddNewDatabase("game", new WKAssetDatabase { levelAssets = { new() { levelName = "Known Level" } } });
            // Only modes.bundle has assets; plain is a bundle with none, notes.txt must be skipped
            // despite its header, and junk has no header.
            Paths.PluginPath = Folder(
                ("modes.bundle", "UnityFS\nM_Gamemode First\nM_Gamemode Second\nMaterial Copied Tests/Lit_1\nMaterial Own Tests/Lit_12\nM_Level New Level\nM_Level Known Level"),
                ("plain", "UnityFS"),
                ("notes.txt", "UnityFS\nM_Gamemode Skipped"),
                ("junk", "not a bundle"));
            // Earlier tests may have filled the list, and the exact-order check below needs it
            // empty.
            Plugin.loadedgamemodes.Clear();

            CL_AssetManager.InitializeAssetManager();
            // A second run must not load the same modes again, or First and Second would appear
            // twice.
            CL_AssetManager.InitializeAssetManager();

            Assert.Equal(new[] { "modes.bundle", "plain" }, Plugin.loadedbundlenames.Where(path => path.StartsWith(Paths.PluginPath)).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Equal(new[] { "First", "Second" }, Plugin.loadedgamemodes.Select(mode => mode.name));
            Material[] materials = Resources.FindObjectsOfTypeAll<Material>();
            // Copied's shader name is the game shader's name plus _1, so it is swapped for the
            // very Shader made above; Own, with _12, keeps its bundle's shader.
            Assert.Same(gameShader, materials.Single(material => material.name == "Copied").shader);
            Assert.Equal("Tests/Lit_12", materials.Single(material => material.name == "Own").shader.name);
            List<M_Level.LevelAssetHolder> added = CL_AssetManager.GetDatabase("umWKdatabase").levelAssets;
            Assert.Single(added, level => level.levelName == "New Level");
            Assert.DoesNotContain(added, level => level.levelName == "Known Level");
            Assert.NotNull(CL_AssetManager.GetLevelAsset("New Level", ""));
        }

        /// <summary>
        /// Space-separated names become modes in order, so "A B C D" gives four modes, A to D.
        /// </summary>
        private static List<M_Gamemode> Modes(string names) => names.Split(' ').Select(name => new M_Gamemode { name = name }).ToList();

        private static Transform Content() => GameObject.Find(MainMenuScene.CustomTab + "/Viewport/Content").transform;

        // The visible buttons of each column after the banner: a mode's name, or "filler".
        private static IEnumerable<string> Columns() => Content().Cast<Transform>().Skip(2).Select(column => string.Join(" ", column.Cast<Transform>()
            .Where(button => button.gameObject.activeSelf).Select(button => button.GetComponent<Image>().enabled ? button.GetComponent<UI_Gamemode_Button>().gamemode.name : "filler")));

        [Fact]
        public void MainMenuLoadRebuildsTheCustomTab()
        {
            GameObject CustomButton() => GameObject.Find(MainMenuScene.PlayPane + "Tabs/Tab Buttons/ModeButton_Custom");
            Plugin.loadedgamemodes = Modes("A B C D");

            MainMenuScene.Load();

            Assert.True(CustomButton().activeSelf);
            Assert.False(Content().Find("Old Entry").gameObject.activeSelf);
            Assert.Equal("CUSTOM", Content().GetComponentInChildren<TMP_Text>().text);
            // A column holds at most three modes, so four modes give one full column and one with
            // D alone.
            Assert.Equal(new[] { "A B C", "D" }, Columns());
            Assert.Equal(937, Content().GetComponent<RectTransform>().rect.width);
            UI_ScrollController scroll = GameObject.Find(MainMenuScene.CustomTab).GetComponent<UI_ScrollController>();
            // Invokes the button's onClick listeners directly; the scroll holder was instantiated,
            // hence its (Clone) suffix.
            void Press(string button) => GameObject.Find(MainMenuScene.CustomTab + "/Scroll Holder(Clone)/" + button).GetComponent<Button>().onClick.Invoke();
            Press("Scroll Right Button");
            Assert.Equal(1, scroll.page);
            Press("Scroll Left Button");
            Assert.Equal(0, scroll.page);

            Plugin.loadedgamemodes = Modes("A B C D E");
            MainMenuScene.Load();

            // Five modes leave the second column one short, so it is padded with a filler entry.
            Assert.Equal(new[] { "A B C", "D E filler" }, Columns());
            Transform filler = Content().Cast<Transform>().Last().Cast<Transform>().Last();
            // The filler stays active but hidden, with its Image, Button and Shadow disabled and
            // all its children inactive.
            Assert.False(filler.GetComponent<Button>().enabled || filler.GetComponent<Shadow>().enabled);
            Assert.All(filler.Cast<Transform>(), child => Assert.False(child.gameObject.activeSelf));

            // Once the plug-in is gone, a new load must hide the custom tab button and leave only
            // the game's original entry, active again.
            Object.Destroy(plugin);
            MainMenuScene.Load();

            Assert.False(CustomButton().activeSelf);
            Assert.True(Assert.Single(Content().Cast<Transform>()).gameObject.activeSelf);
        }
    }
}
