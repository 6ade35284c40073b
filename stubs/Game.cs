// Stand-in for the game that loads the plug-in: its asset manager, levels, modes and the parts of
// its Main-Menu that the plug-in uses; only the members that are called.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CL_AssetManager
{
    private static readonly Dictionary<string, WKAssetDatabase> databases = new();
    private static List<M_Level.LevelAssetHolder> levels = new();

    // Patched by the plug-in; not inlined, so that the patch always runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitializeAssetManager() => RefreshDatabaseList();

    public static WKAssetDatabase GetDatabase(string name) => databases.TryGetValue(name, out WKAssetDatabase database) ? database : null;

    public static void AddNewDatabase(string name, WKAssetDatabase database) => databases[name] = database;

    public static void RefreshDatabaseList() => levels = databases.Values.SelectMany(database => database.levelAssets).ToList();

    public static M_Level.LevelAssetHolder GetLevelAsset(string levelName, string unused) => levels.FirstOrDefault(level => level.levelName == levelName);
}

public class WKAssetDatabase : ScriptableObject
{
    public List<M_Level.LevelAssetHolder> levelAssets = new();
}

public class M_Level : MonoBehaviour
{
    public string levelName;

    public class LevelAssetHolder
    {
        public string levelName;
        public M_Level level;
        public AssetReferenceGameObject levelAssetReference;

        public static LevelAssetHolder GetNewHolderFromLevel(M_Level level) => new LevelAssetHolder { levelName = level.levelName, level = level };
    }
}

public class M_Gamemode : ScriptableObject
{
}

public class UI_ScrollController : MonoBehaviour
{
    public int page;

    public void ScrollToNextPage() => page++;

    public void ScrollToPreviousPage() => page--;
}

public class UI_Gamemode_Button : MonoBehaviour
{
    public M_Gamemode gamemode;
}

// The Main-Menu scene, made in code (no scene file): just the objects that the plug-in looks up.
public static class MainMenuScene
{
    public const string PlayPane = "Canvas - Screens/Screens/Canvas - Screen - Play/Play Menu/Play Pane/";
    public const string CustomTab = PlayPane + "Tab Objects/Play Pane - Scroll View Tab - Custom";
    private const string EndlessTab = PlayPane + "Tab Objects/Play Pane - Scroll View Tab - Endless Variant/";

    private static GameObject root;

    // Replaces the menu of an earlier load, then loads "Main-Menu".
    public static void Load()
    {
        if (root != null)
        {
            Object.Destroy(root);
        }
        root = new GameObject("Canvas - Screens", typeof(RectTransform));
        Make(PlayPane + "Tabs/Tab Buttons/ModeButton_Custom").SetActive(false);
        Make(CustomTab).AddComponent<UI_ScrollController>();
        Make(CustomTab + "/Scroll Holder");
        Make(CustomTab + "/Viewport/Content/Old Entry");
        Make(CustomTab).SetActive(false);
        Make(EndlessTab + "Scroll Holder/Scroll Right Button").AddComponent<Button>();
        Make(EndlessTab + "Scroll Holder/Scroll Left Button").AddComponent<Button>();
        Make(EndlessTab + "Viewport/Content/Mode - Major Section Break - Endless").AddComponent<TMP_Text>().text = "ENDLESS";
        GameObject silos = Make(EndlessTab + "Viewport/Content/Other Endless/Mode Selection Button - Silos/Label").transform.parent.gameObject;
        silos.AddComponent<UI_Gamemode_Button>();
        silos.AddComponent<Image>();
        silos.AddComponent<Button>();
        silos.AddComponent<Shadow>();
        SceneManager.LoadScene("Main-Menu");
    }

    // Finds or makes each object on the path under the root.
    private static GameObject Make(string path)
    {
        Transform transform = root.transform;
        foreach (string name in path.Split('/').Skip(1))
        {
            Transform child = transform.Find(name);
            if (child == null)
            {
                child = new GameObject(name, typeof(RectTransform)).transform;
                child.parent = transform;
            }
            transform = child;
        }
        return transform.gameObject;
    }
}
