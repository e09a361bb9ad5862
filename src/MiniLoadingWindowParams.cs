/*
 * Carries the request MiniLoadingWindow waits on and the action it runs on close.
 */
using MiroRix.UI;

public class MiniLoadingWindowParams : WindowParams
{
    public BestHTTP.HTTPRequest httpRequest;
    public System.Action closeFunc;
}
