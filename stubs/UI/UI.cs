// Stand-in for the Unity engine's UI components (UnityEngine.UI Graphic, RawImage, Image, Button); not the real engine.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Graphic : Behaviour
{
    public Color color = Color.white;

    public RectTransform rectTransform
    {
        get { return (RectTransform)transform; }
    }
}

public class RawImage : Graphic
{
    public Texture texture;
}

public class Image : Graphic
{
}

public class Button : Behaviour
{
    public class ButtonClickedEvent : UnityEvent
    {
    }

    // Instantiate gives each clone its own empty event.
    public ButtonClickedEvent onClick = new ButtonClickedEvent();
    public bool interactable = true;
}
