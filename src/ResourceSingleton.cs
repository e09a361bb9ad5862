using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// One shared instance of T, loaded once from the resource file named after the type (T.json
/// beside the program); without the file the defaults of T are used.
/// </summary>
public class ResourceSingleton<T> where T : new()
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                string path = Path.Combine(AppContext.BaseDirectory, typeof(T).Name + ".json");
                JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
                options.Converters.Add(new JsonStringEnumConverter());
                instance = File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), options) : new T();
            }
            return instance;
        }
    }
}
