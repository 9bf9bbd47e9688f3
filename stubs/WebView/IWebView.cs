/*
 * Stand-in for the game's web view (Vuplex.WebView): the prefab that holds a web view, and the web
 * view's one call that the plugin makes. ChromiumWebView implements it.
 */
namespace Vuplex.WebView;

/// <summary>A browser view drawn in the game.</summary>
public interface IWebView
{
    /// <summary>Runs the script in the page, and hands its result to the callback later.</summary>
    void ExecuteJavaScript(string javaScript, Action<string> callback);
}

/// <summary>The prefab that draws a web view on a canvas.</summary>
public sealed class CanvasWebViewPrefab
{
    /// <summary>The web view; null until it is up.</summary>
    public IWebView? WebView { get; set; }
}
