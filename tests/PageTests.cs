/*
 * The plugin in the started game: the host's frames drive ListPage, whose scripts run in the
 * stand-in web UI in Chromium, and the tests read what the page then shows.
 */
using EventList.Example;
using GameCore.HotUpdate.Battle.Logic;
using Xunit;

namespace EventList.Tests;

public sealed class PageTests
{
    /// <summary>The CoreUI1 and PhoneSMS documents as d and sms, for a query's body.</summary>
    private const string Frames =
        "var d=document.querySelector('iframe[src=\"CoreUI1.html\"]').contentDocument,"
        + "sms=document.querySelector('iframe[src=\"PhoneSMS.html\"]').contentDocument;";

    /// <summary>The 事件 group's rows, top to bottom as the page shows them.</summary>
    private const string EventRows =
        "return Array.from(d.querySelectorAll('.event-group')[1].querySelectorAll('.event-row'))"
        + ".sort(function(a,b){return a.getBoundingClientRect().top-b.getBoundingClientRect().top;})"
        + ".map(function(r){return r.firstChild.nodeValue;}).join(',');";

    /// <summary>The event badge on the phone button and on the messages app's icon.</summary>
    private const string Badges =
        "function b(e){return e?e.textContent+' '+getComputedStyle(e).backgroundColor:'none';}"
        + "return b(d.querySelector('.phone-button .sl-event-badge'))+'|'+b(sms.querySelector('.sms-app-icon .sl-event-badge'));";

    [Fact]
    public async Task Start_ChecksThenInstalls_HoldsTheListToItsHeight_AndReportsAPageWithoutIt()
    {
        await using Host host = await Host.Start(PluginTests.NewGame("MaxHeight = 0"), isToolkitInstalled: false);

        RunUntil(host, () => PluginTests.ReadLog().Contains("page script sent to CoreUI1 (install 1): the events list is held to its height"));
        Assert.Contains("the page script is not in CoreUI1", PluginTests.ReadLog());
        Assert.Equal("136", await Query(host, "return String(d.querySelector('.event-list').getBoundingClientRect().height);"));

        await Query(host, "d.querySelector('.event-list').remove();return '';");
        RunUntil(host, () => PluginTests.ReadLog().Contains("(unsupported: no events list"));
    }

    [Fact]
    public async Task ImportantEvents_MoveUpUnderEachFlag_AndBackToTheGamesOrder()
    {
        await using Host host = await Host.Start(PluginTests.NewGame(), isToolkitInstalled: true);

        await ShowsAfter(host, null, EventRows, "营地失火,尸潮来袭,医治伤员,护送幸存者,搜寻物资,修补围墙,清理仓库");
        await ShowsAfter(host, "CountdownSoonestFirst = false", EventRows, "营地失火,尸潮来袭,护送幸存者,医治伤员,搜寻物资,修补围墙,清理仓库");
        await ShowsAfter(host, "CountdownOnTop = false", EventRows, "营地失火,尸潮来袭,搜寻物资,护送幸存者,修补围墙,医治伤员,清理仓库");
        await ShowsAfter(host, "ImportantOnTop = false", EventRows, "搜寻物资,护送幸存者,营地失火,修补围墙,医治伤员,尸潮来袭,清理仓库");
    }

    [Fact]
    public async Task PhoneBadge_CountsWaitingTexts_OrangeWithAnHourglassWhenTimed_AndNoneWhenOff()
    {
        string game = PluginTests.NewGame();
        File.WriteAllText(Path.Combine(game, "phone.json"),
            """{"conversations":[{"contactId":1,"messages":[{"isEvent":true,"eventState":"pending","taskDeadlineGameSec":5400}]},"""
            + """{"contactId":2,"messages":[{"isEvent":true,"eventState":"pending"}]}]}""");
        await using Host host = await Host.Start(game, isToolkitInstalled: true);

        await ShowsAfter(host, null, Badges, "⏳2 rgb(255, 140, 0)|⏳2 rgb(255, 140, 0)");
        BattleLogicWorld.Instance._PhoneSMSManager!._conversations![0].Messages![0].TaskDeadlineGameSec = 0;
        await ShowsAfter(host, null, Badges, "2 rgb(52, 120, 220)|2 rgb(52, 120, 220)");
        await ShowsAfter(host, "PhoneEventBadge = false", Badges, "none|none");
        Assert.Contains("no event badge", PluginTests.ReadLog());
    }

    /// <summary>Saves <paramref name="setting"/> to the .cfg, if given, and runs frames until the query answers <paramref name="expected"/>.</summary>
    private static async Task ShowsAfter(Host host, string? setting, string query, string expected)
    {
        if (setting is not null)
        {
            PluginTests.WriteConfig(setting);
            host.Plugin.Config.Reload();
        }

        string shown = "";
        for (int frame = 0; frame < 40 && shown != expected; frame++)
        {
            host.RunFrames(0.25);
            shown = await Query(host, query);
        }

        Assert.Equal(expected, shown);
    }

    private static void RunUntil(Host host, Func<bool> isDone)
    {
        for (int frame = 0; frame < 40 && !isDone(); frame++) host.RunFrames(0.25);
        Assert.True(isDone());
    }

    /// <summary>What a script with the frames at hand returns, run in the web view.</summary>
    private static Task<string> Query(Host host, string body)
    {
        TaskCompletionSource<string> answer = new();
        host.WebView.ExecuteJavaScript($"(function(){{{Frames}{body}}})()", answer.SetResult);
        return answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }
}
