// Stand-in for the Unity engine (with its UI, Events, SceneManagement and AddressableAssets parts)
// and TMPro: plain objects in memory, no renderer, no layout; only the members that are called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        // Every live object, as Resources finds them.
        internal static readonly List<Object> live = new();

        public Object() => live.Add(this);

        public string name { get; set; }

        internal virtual Object Clone()
        {
            Object copy = (Object)MemberwiseClone();
            live.Add(copy);
            return copy;
        }

        // Copies the original's GameObject, components and children under parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = (GameObject)source.Clone();
            copy.name += "(Clone)";
            copy.transform.parent = parent;
            return original is Component component ? (T)(Object)copy.components[source.components.IndexOf(component)] : (T)(Object)copy;
        }

        /// <summary>
        /// Destruction happens at once in this stub, while Unity's Destroy waits until the end of
        /// the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform)
                {
                    Destroy(child.gameObject);
                }
                gameObject.transform.parent = null;
                gameObject.components.ToList().ForEach(Destroy);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                // Only a public OnDestroy is found here, since Message uses Type.GetMethod; Unity
                // also calls a private one.
                Message(component, "OnDestroy");
            }
            live.Remove(obj);
        }

        // Calls a message such as Awake where the object has it.
        internal static void Message(Object target, string method) => target.GetType().GetMethod(method)?.Invoke(target, null);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();

        // Of the components, only a RectTransform is taken, in place of the Transform.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Unity would also add every other listed type as a component.
            this.components.Add(components.Contains(typeof(RectTransform)) ? new RectTransform { gameObject = this } : new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new() { gameObject = this };
            components.Add(component);
            // Only a public Awake runs here, while Unity calls Awake whatever its access.
            Message(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => !includeInactive && !activeSelf ? new T[0]
            : components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        // "a/b/c": "a" is an active root object, the rest are children by name, inactive ones too.
        public static GameObject Find(string name)
        {
            string[] names = name.Split('/');
            Transform found = live.OfType<GameObject>().FirstOrDefault(root => root.activeSelf && root.transform.parent == null && root.name == names[0])?.transform;
            foreach (string child in names.Skip(1))
            {
                found = found?.Find(child);
            }
            return found?.gameObject;
        }

        internal override Object Clone()
        {
            GameObject copy = (GameObject)base.Clone();
            copy.components = components.Select(component => (Component)component.Clone()).ToList();
            copy.components.ForEach(component => component.gameObject = copy);
            foreach (Transform child in transform)
            {
                ((GameObject)child.gameObject.Clone()).transform.parent = copy.transform;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentsInChildren<T>(false).FirstOrDefault();
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// Unity's Transform.Find also accepts a slash-separated path; this stub compares only the
        /// names of direct children.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal override Object Clone()
        {
            Transform copy = (Transform)base.Clone();
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public struct Rect
    {
        public float width;
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal
        }

        public Rect rect { get; private set; }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) => rect = new Rect { width = size };
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        // There is no layout to update.
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    // A shader of the game's, or a bundle's own copy of one.
    public class Shader : Object
    {
        public Shader(string name) => this.name = name;
    }

    public class Material : Object
    {
        public Material(Shader shader) => this.shader = shader;

        public Shader shader { get; set; }
    }

    // A stand-in bundle: a text file, "UnityFS", then one asset a line (see README.md).
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new();

        public static AssetBundle LoadFromFile(string path)
        {
            string[] lines = File.ReadAllLines(path);
            if (lines.FirstOrDefault() != "UnityFS")
            {
                return null;
            }
            AssetBundle bundle = new();
            foreach (string[] words in lines.Skip(1).Select(line => line.Split(new[] { ' ' }, 2)))
            {
                if (words[0] == "M_Gamemode")
                {
                    bundle.assets.Add(new M_Gamemode { name = words[1] });
                }
                else if (words[0] == "Material")
                {
                    string[] material = words[1].Split(new[] { ' ' }, 2);
                    bundle.assets.Add(new Material(new Shader(material[1])) { name = material[0] });
                }
                else if (words[0] == "M_Level")
                {
                    GameObject level = new(words[1]);
                    level.AddComponent<M_Level>().levelName = words[1];
                    bundle.assets.Add(level);
                }
            }
            return bundle;
        }

        public Object[] LoadAllAssets() => assets.ToArray();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode
    {
        Single
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // There are no scene files: the caller makes the scene's objects first.
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; private set; } = new();

        // Listeners added at run time are not copied.
        internal override Object Clone()
        {
            Button copy = (Button)base.Clone();
            copy.onClick = new UnityEvent();
            return copy;
        }
    }

    public class Image : MonoBehaviour
    {
    }

    public class Shadow : MonoBehaviour
    {
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReferenceGameObject
    {
        /// <summary>
        /// The GUID is dropped in this stub, unlike Addressables, whose AssetReference keeps it as
        /// AssetGUID.
        /// </summary>
        public AssetReferenceGameObject(string guid)
        {
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
    }
}
