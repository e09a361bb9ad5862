// Stands in for the platform account library: the signed-in user's id and name, read from the
// environment (PLATFORM_USER_ID, PLATFORM_USER_NAME), and blank placeholder avatar textures.
using System;
using UnityEngine;

public static class PlatformAccount
{
    public const ulong DEFAULT_USER_ID = 76561190000000001;
    public const string DEFAULT_USER_NAME = "Player";

    public static ulong GetUserId()
    {
        ulong id;
        return ulong.TryParse(Environment.GetEnvironmentVariable("PLATFORM_USER_ID"), out id) ? id : DEFAULT_USER_ID;
    }

    public static string GetUserName()
    {
        string name = Environment.GetEnvironmentVariable("PLATFORM_USER_NAME");
        return string.IsNullOrEmpty(name) ? DEFAULT_USER_NAME : name;
    }

    public static Texture2D CreateBlankAvatar(int size)
    {
        return new Texture2D(size, size);
    }
}
