/*
 * Carries the title and message that AlertWindow shows.
 */
using MiroRix.UI;

public class AlertWindowParams : WindowParams
{
    public string title;
    public string message;
}
