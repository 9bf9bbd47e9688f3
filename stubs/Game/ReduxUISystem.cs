/*
 * Stand-in for the game's UI system (GameCore.HotUpdate.ReduxUI): the layer that holds the web view
 * the game's HUD is drawn in. The host puts the web view in it once the web UI is up.
 */
using Vuplex.WebView;

namespace GameCore.HotUpdate.ReduxUI;

/// <summary>The game's UI.</summary>
public sealed class ReduxUISystem : BaseSingleton<ReduxUISystem>
{
    private readonly WebUILayer _webUILayer = new();

    /// <summary>The layer of the web UI.</summary>
    public WebUILayer GetWebUILayer() => _webUILayer;
}

/// <summary>The UI layer drawn by a web view.</summary>
public sealed class WebUILayer
{
    /// <summary>The web view's prefab; null until the web UI is up.</summary>
    public CanvasWebViewPrefab? canvasWebViewPrefab;
}
