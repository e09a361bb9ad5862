namespace MiroRix.UI
{
    /// <summary>
    /// Base of the parameters a window is opened with.
    /// </summary>
    public class WindowParams
    {
    }
}
