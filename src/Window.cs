using UnityEngine;

namespace MiroRix.UI
{
    /// <summary>
    /// Base of every window. The WindowManager shows the object and then calls Open with the
    /// parameters it was given, which may be null.
    /// </summary>
    public class Window : MonoBehaviour
    {
        public virtual void Open(WindowParams windowParams)
        {
        }

        public virtual void Close()
        {
            WindowManager.instance.CloseWindow(this);
        }
    }
}
