/*
 * Stand-in for the game's Chromium-backed web view: Debian's Chromium, headless, driven through
 * PuppeteerSharp. Scripts run in the top page, and their results reach the callback later, from
 * another thread, as in the game.
 */
using PuppeteerSharp;

namespace Vuplex.WebView;

/// <summary>A web view that runs its page in a headless Chromium.</summary>
public sealed class ChromiumWebView : IWebView, IAsyncDisposable
{
    /// <summary>Debian's Chromium, so that nothing is downloaded.</summary>
    private const string ChromiumPath = "/usr/bin/chromium";

    private readonly IBrowser _browser;
    private readonly IPage _page;

    private ChromiumWebView(IBrowser browser, IPage page) => (_browser, _page) = (browser, page);

    /// <summary>A new Chromium with the page at <paramref name="pagePath"/> loaded, frames included.</summary>
    public static async Task<ChromiumWebView> Open(string pagePath)
    {
        IBrowser browser = await Puppeteer.LaunchAsync(new()
        {
            ExecutablePath = ChromiumPath,
            Headless = true,
            Args =
            [
                "--no-sandbox", "--disable-gpu", "--allow-file-access-from-files", "--no-first-run",
                "--disable-background-networking", "--disable-component-update", "--disable-sync",
            ],
        });
        IPage page = (await browser.PagesAsync()).FirstOrDefault() ?? await browser.NewPageAsync();
        await page.GoToAsync(new Uri(Path.GetFullPath(pagePath)).AbsoluteUri, WaitUntilNavigation.Load);
        return new(browser, page);
    }

    /// <inheritdoc/>
    public void ExecuteJavaScript(string javaScript, Action<string> callback)
    {
        if (_page.IsClosed) throw new InvalidOperationException("the web view is closed");
        _ = Task.Run(async () =>
        {
            string result;
            try
            {
                result = await _page.EvaluateExpressionAsync<string>(javaScript) ?? "";
            }
            catch (Exception error)
            {
                result = error.Message;
            }

            callback(result);
        });
    }

    /// <summary>Saves what the page shows as a PNG.</summary>
    public Task Screenshot(string path) => _page.ScreenshotAsync(path);

    /// <summary>Closes Chromium.</summary>
    public async ValueTask DisposeAsync() => await _browser.CloseAsync();
}
