/*
 * Open takes the request and callback from its params and sends the request if it has not been
 * sent yet. Update polls every frame, and once the request has finished or failed, or there was
 * none, it closes and runs the callback.
 */
using BestHTTP;
using MiroRix.UI;

/// <summary>
/// Stays open while its request is on its way, then closes and calls closeFunc.
/// </summary>
public class MiniLoadingWindow : Window
{
    private HTTPRequest httpRequest;
    private System.Action closeFunc;

    public override void Open(WindowParams windowParams)
    {
        MiniLoadingWindowParams p = windowParams as MiniLoadingWindowParams;
        httpRequest = p != null ? p.httpRequest : null;
        closeFunc = p != null ? p.closeFunc : null;

        // Only a request still in its Initial state is sent; one the caller already sent is just
        // watched.
        if (httpRequest != null && httpRequest.State == HTTPRequestStates.Initial)
        {
            httpRequest.Send();
        }
    }

    private void Update()
    {
        if (httpRequest == null || httpRequest.State == HTTPRequestStates.Finished || httpRequest.State == HTTPRequestStates.Error)
        {
            // The callback is taken out and the fields are cleared before Close, so it runs at
            // most once per Open.
            System.Action func = closeFunc;
            httpRequest = null;
            closeFunc = null;
            Close();
            if (func != null)
            {
                func();
            }
        }
    }
}
