// Stand-in for the Unity engine's assets, renderers, attributes, PlayerPrefs and Debug (UnityEngine); not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Material : Object
{
    public Material(string name = "Material") => this.name = name;
}

public class Texture : Object
{
    public int width { get; set; }
    public int height { get; set; }
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
        name = "Texture2D";
    }
}

public class Renderer : Component
{
    public bool enabled = true;
    public Material sharedMaterial;

    // One material per renderer here: material is sharedMaterial.
    public Material material
    {
        get => sharedMaterial;
        set => sharedMaterial = value;
    }
}

public class MeshRenderer : Renderer
{
}

public class ParticleSystem : Component
{
    public float duration = 1f;
    bool playing;
    float startTime;

    /// <summary>
    /// isPlaying turns false once duration has passed since Play, while Unity keeps a looping
    /// system playing until Stop is called.
    /// </summary>
    public bool isPlaying => playing && Time.time - startTime < duration;
    public void Stop() => playing = false;

    public void Play()
    {
        playing = true;
        startTime = Time.time;
    }
}

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class HeaderAttribute : Attribute
{
    /// <summary>
    /// The header text is dropped here, while Unity's HeaderAttribute keeps it in its public header
    /// field.
    /// </summary>
    public HeaderAttribute(string header)
    {
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}

public class ScriptableObject : Object
{
}

/// <summary>Kept in memory only.</summary>
public static class PlayerPrefs
{
    static readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    public static void SetString(string key, string value) => values[key] = value;
    public static void SetInt(string key, int value) => values[key] = value;
    public static bool HasKey(string key) => values.ContainsKey(key);
    public static void DeleteKey(string key) => values.Remove(key);
    public static void DeleteAll() => values.Clear();
    public static void Save()
    {
    }
}

/// <summary>Writes to standard error; standard output is left for what the player sees.</summary>
public static class Debug
{
    public static void Log(object message) => Console.Error.WriteLine(message);
    public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
}
