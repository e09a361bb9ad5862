// Stand-in for the Unity engine's Input and KeyCode (UnityEngine); not the real engine. The driver feeds the input.
using System.Collections.Generic;

namespace UnityEngine;

public enum KeyCode
{
    None = 0,
    Backspace = 8,
    Tab = 9,
    Return = 13,
    Escape = 27,
    Space = 32,
    RightShift = 303,
    LeftShift = 304,
    Mouse0 = 323,
    Mouse1 = 324
}

public static class Input
{
    static readonly HashSet<int> buttonsDown = new HashSet<int>();
    static readonly HashSet<int> buttonsUp = new HashSet<int>();
    static readonly HashSet<int> buttonsHeld = new HashSet<int>();
    static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

    public static Vector3 mousePosition { get; private set; }
    public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
    public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);
    public static bool GetMouseButton(int button) => buttonsHeld.Contains(button);
    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    /// <summary>
    /// GetKey reads the same one-frame set as GetKeyDown, so it is true only in the frame of the
    /// press, while Unity's GetKey stays true for as long as the key is held.
    /// </summary>
    public static bool GetKey(KeyCode key) => keysDown.Contains(key);

    // Driver side. Down, up and key flags last for the next Frame only.
    public static void SetMousePosition(Vector3 position) => mousePosition = position;
    public static void PressKey(KeyCode key) => keysDown.Add(key);

    public static void PressMouse(int button)
    {
        buttonsDown.Add(button);
        buttonsHeld.Add(button);
    }

    public static void ReleaseMouse(int button)
    {
        buttonsUp.Add(button);
        buttonsHeld.Remove(button);
    }

    internal static void EndFrame()
    {
        buttonsDown.Clear();
        buttonsUp.Clear();
        keysDown.Clear();
    }

    internal static void Clear()
    {
        EndFrame();
        buttonsHeld.Clear();
        mousePosition = Vector3.zero;
    }
}
