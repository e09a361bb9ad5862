/*
 * Keeps the open child windows in a list ordered by opening, the last entry being topmost, and
 * mirrors that order in the sibling order. OpenWindow first closes everything through each
 * window's own Close, then opens like the overlay variant. Windows are looked up among inactive
 * children too, so each must already exist under this object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiroRix.UI
{
    /// <summary>
    /// Opens and closes the windows that sit as children under this object. OpenWindow replaces
    /// whatever is open; OpenWindowOverlay opens on top of it.
    /// </summary>
    public class WindowManager : MonoBehaviour
    {
        public static WindowManager instance;

        private List<Window> openWindows = new List<Window>();

        private void Awake()
        {
            instance = this;
        }

        public T OpenWindow<T>() where T : Window
        {
            CloseAllWindows();
            return OpenWindowOverlay<T>(null);
        }

        public T OpenWindowOverlay<T>() where T : Window
        {
            return OpenWindowOverlay<T>(null);
        }

        public T OpenWindowOverlay<T>(WindowParams windowParams) where T : Window
        {
            // The true argument includes inactive children; closed windows are kept inactive, so
            // without it a closed window could not be found again.
            T window = GetComponentInChildren<T>(true);
            if (window == null)
            {
                Debug.Log("WindowManager: no window " + typeof(T).Name);
                return null;
            }
            // Removing before adding keeps a window listed once, so reopening an open window moves
            // it to the top.
            openWindows.Remove(window);
            openWindows.Add(window);
            window.gameObject.SetActive(true);
            window.transform.SetAsLastSibling();
            window.Open(windowParams);
            return window;
        }

        public List<Window> GetCurrentWindows()
        {
            // A copy, so callers may keep it or close windows while walking it without changing
            // openWindows under them.
            return new List<Window>(openWindows);
        }

        public void CloseWindow(Window window)
        {
            if (openWindows.Remove(window))
            {
                window.gameObject.SetActive(false);
            }
        }

        public void CloseAllWindows()
        {
            // Walks a copy, because windows may leave openWindows while this loop runs.
            foreach (Window window in GetCurrentWindows())
            {
                window.Close();
            }
        }
    }
}
