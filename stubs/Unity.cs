//Stand-in for the Unity engine: objects, components and assets, with no engine behind them
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name { get; set; }

    /// <summary>
    /// Only null gives false here, while in Unity a destroyed object also counts as false.
    /// </summary>
    public static implicit operator bool(Object obj) => obj != null;

    //Unity sends Awake and Start to the scripts that define them
    internal static void SendMessage(object target, string methodName) => target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new()
    {
        T instance = new T();
        SendMessage(instance, "Awake");
        return instance;
    }
}

public class GameObject : Object
{
    private readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        SendMessage(component, "Awake");
        // Start runs right after Awake here, while Unity runs it later, before the object's first
        // frame update.
        SendMessage(component, "Start");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    //No object has children here
    public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
}

public class Transform : Component { }

public class Renderer : Component { }

public class MonoBehaviour : Component { }

public class Shader : Object { }

public class Material : Object
{
    public Shader shader;
}

public class Mesh : Object { }

public class Sprite : Object { }

//The bundle is a text list, a line for each asset: its type, a space, its path
public class AssetBundle : Object
{
    private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

    public static AssetBundle LoadFromStream(Stream stream)
    {
        AssetBundle bundle = new AssetBundle();
        foreach (string line in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] typeAndPath = line.Split(' ', 2);
            Object asset = (Object)Activator.CreateInstance(Type.GetType("UnityEngine." + typeAndPath[0]));
            asset.name = Path.GetFileNameWithoutExtension(typeAndPath[1].Replace('\\', '/'));
            bundle.assets[typeAndPath[1]] = asset;
        }
        return bundle;
    }

    public T LoadAsset<T>(string name) where T : Object => assets.GetValueOrDefault(name) as T;
}
