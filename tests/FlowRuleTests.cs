/*
 * Checks the rules behind the match flow. It covers the order of exit and enter events and when a
 * state's scene gets built, a start state placed in a freshly loaded scene, and state completions
 * that no case handles. It also covers messages that arrive after their state was left, matchmaker
 * failures, and retries of a unique match name. Each test builds its scenes through
 * EngineHost.RegisterScene or its own GameObjects, then runs frames until the awaited callbacks or
 * events have fired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Network.Scripts;
using Network.Scripts.Client;
using Network.Scripts.NetworkMessaging.Messages;
using Network.Scripts.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using NetworkManager = Network.Scripts.NetworkManager;

public class FlowRuleTests : FlowTest
{
    /// <summary>
    /// The server switcher starts in CreateMatch and the client switcher starts in Join, so first
    /// is the state the very first exit reports.
    /// </summary>
    [Theory]
    [InlineData(true, "CreateMatch")]
    [InlineData(false, "Join")]
    public void SwitcherExitsThenEntersWithDataLoadingOnlyMissingNamedScenes(bool server, string first)
    {
        // Each recorded event carries the build count at that moment, which shows whether Target
        // was built before the event fired.
        var builds = 0;
        EngineHost.RegisterScene("Target", () => builds++);
        EngineHost.RegisterScene("Switch", () =>
        {
            var go = new GameObject("Switch");
            // Only the Game state is given a scene here, so only entering Game should build
            // Target.
            EngineHost.SetField(server ? go.AddComponent<ServerStateSwitcher>() : go.AddComponent<ClientStateSwitcher>(), "_gameScene", "Target");
        });
        SceneManager.LoadScene("Switch");
        EngineHost.Frame();
        var seen = new List<string>();
        void Add(string what, object state, object data) => seen.Add($"{what} {state} {data} {builds}");
        // change hides which side's switcher is driven, so one loop serves both sides; the state
        // name is parsed into that side's enum.
        Action<string, string> change;
        if (server)
        {
            var switcher = ServerStateSwitcher.Instance;
            switcher.StateExited += (state, data) => Add("exit", state, data);
            switcher.StateEntered += (state, data) => Add("enter", state, data);
            change = (state, data) => switcher.ChangeState(Enum.Parse<ServerStates>(state), data);
        }
        else
        {
            var switcher = ClientStateSwitcher.Instance;
            switcher.StateExited += (state, data) => Add("exit", state, data);
            switcher.StateEntered += (state, data) => Add("enter", state, data);
            change = (state, data) => switcher.ChangeState(Enum.Parse<ClientStates>(state), data);
        }

        foreach (var (state, data) in new[] { ("Lobby", "a"), ("Game", "b"), ("Game", "c") })
        {
            // A change should raise exactly one exit and one enter, so the loop waits for two new
            // entries before making the next change.
            var count = seen.Count + 2;
            change(state, data);
            Until(() => seen.Count == count);
        }

        // Traced: each exit carries the new data, so leaving CreateMatch reports a. The first
        // entry into Game builds Target before StateEntered fires, so the count is 1. Changing
        // from Game to Game still exits and re-enters, but Target is already loaded and is not
        // built again.
        Assert.Equal(new[] { $"exit {first} a 0", "enter Lobby a 0", "exit Lobby b 0", "enter Game b 1", "exit Game c 1", "enter Game c 1" }, seen);
        Assert.DoesNotContain("[Error]", Log.ToString());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StartStateOnASceneObjectIsEnteredAcrossTheSceneLoad(bool server)
    {
        EngineHost.RegisterScene("Target", () => { });
        EngineHost.RegisterScene("Start", () =>
        {
            var go = new GameObject("Switch");
            var start = new GameObject("Start");
            if (server)
            {
                // On the server the start state's target is CreateMatch, whose scene is set to
                // Target; on the client it is Join.
                EngineHost.SetField(go.AddComponent<ServerStateSwitcher>(), "_createMatchScene", "Target");
                start.AddComponent<ServerStartState>();
            }
            else
            {
                EngineHost.SetField(go.AddComponent<ClientStateSwitcher>(), "_joinScene", "Target");
                start.AddComponent<ClientStartState>();
            }
        });
        SceneManager.LoadScene("Start");
        EngineHost.Frame();
        // Track runs only after the frame that loaded Start. The entry must therefore be raised on
        // a later frame to be recorded, and Reach waits for it.
        Track();
        Reach(server ? "SCreateMatch" : "CJoin");
    }

    [Fact]
    public void UnhandledCompletionsOnlyLog()
    {
        // All four components share one bare GameObject, with no scene or network behind them.
        var go = new GameObject("States");
        go.AddComponent<ServerStateSwitcher>();
        go.AddComponent<ServerStateController>();
        go.AddComponent<ClientStateSwitcher>();
        go.AddComponent<ClientStateController>();
        Track();

        // Completing CreateMatch or Lobby on the server only logs a warning, and completing Join,
        // Ready or Game on the client only logs an error.
        foreach (var state in new[] { ServerStates.CreateMatch, ServerStates.Lobby })
        {
            ServerStateController.Instance.SetStateCompleted(state);
            Assert.True(Logged($"[Warning] Unhandled case: {state}."));
        }
        foreach (var state in new[] { ClientStates.Join, ClientStates.Ready, ClientStates.Game })
        {
            ClientStateController.Instance.SetStateCompleted(state);
            Assert.True(Logged($"[Error] Unhandled state submitted for submission: {state}."));
        }
        // Running 0.2 s lets any delayed transition show up in Entered before the check.
        EngineHost.RunFor(0.2f);

        Assert.Empty(Entered);
        Assert.DoesNotContain("Exception", Log.ToString());
    }

    [Fact]
    public void LeftStatesNoLongerListen()
    {
        BothInGame();

        // BothInGame reached Game through these same two messages. Sending them again after their
        // states were left must not cause a second entry.
        ClientMessageManager.Instance.SendNetworkMessageToServer(new EnteredStateMessage { EnteredState = "Ready" });
        ServerEntered("Game");
        // The stop condition never holds, so the messages get the whole 0.5 s to be acted on.
        EngineHost.RunUntil(() => false, 0.5f);

        Assert.Equal(1, Entered.Count(e => e == "SGame"));
        Assert.Equal(1, Entered.Count(e => e == "CGame"));
    }

    [Fact]
    public void MatchmakerFailuresAreReported()
    {
        new GameObject("Net").AddComponent<NetworkManager>();
        // The matchmaker is pointed at a plain file instead of a folder, so its requests fail with
        // a "Matchmaker folder" error.
        MatchmakerBroken();
        string joinInfo = null;
        List<string> destroyInfos = null;
        // destroyed starts true, so the false asserted below can only come from the callback.
        var destroyed = true;

        Routine(MatchMakingUtility.FindAndJoinMatch("DevMatch", (ok, info, match) => joinInfo = ok ? "joined" : info));
        Routine(MatchMakingUtility.DestroyAllCoroutine("DevMatch", (ok, infos, matches) => (destroyed, destroyInfos) = (ok, infos)));
        Until(() => joinInfo != null && destroyInfos != null);

        Assert.StartsWith("Failed attempt to find match: Matchmaker folder", joinInfo);
        Assert.False(destroyed);
        // A listing that fails gives a single info and destroys nothing.
        Assert.StartsWith("Failed attempt to find matches: Matchmaker folder", Assert.Single(destroyInfos));
    }

    [Fact]
    public void JoiningAMatchGoneAfterListingFails()
    {
        new GameObject("Net").AddComponent<NetworkManager>();
        var match = NewMatch("Gone");
        string joinInfo = null;
        var joined = true;

        // The join is started just before the destroy. The test expects the match to be listed but
        // gone by the time the join is attempted, which gives the join error.
        Routine(MatchMakingUtility.FindAndJoinMatch("Gone", (ok, info, m) => (joined, joinInfo) = (ok, info)));
        Routine(MatchMakingUtility.DestroyMatchCoroutine(match, (ok, info) => { }));
        Until(() => joinInfo != null);

        Assert.False(joined);
        Assert.StartsWith("Failed to join match: ", joinInfo);
    }

    [Fact]
    public void UniqueMatchRetriesWhileItsNameIsTaken()
    {
        new GameObject("Net").AddComponent<NetworkManager>();
        // The blocker's name contains every four-letter uppercase name. While it exists, every
        // candidate counts as taken, on the assumption that the name filter matches names that
        // contain the candidate.
        var everyName = NewMatch(EveryFourLetterName());
        var done = false;
        string name = null;

        Routine(MatchMakingUtility.CreateUniqueMatchCoroutine((ok, info, matchName, match) => (done, name) = (ok, matchName)));
        // Half a second of retries against the blocker must not finish.
        EngineHost.RunFor(0.5f);
        Assert.False(done);
        DestroyMatch(everyName);
        Until(() => done);

        Assert.Matches("^[A-Z]{4}$", name);
        // With the blocker destroyed, the chosen name belongs to the only match left.
        Assert.Equal(name, Assert.Single(Matches("")).name);
    }

    /// <summary>
    /// A de Bruijn sequence: every four-letter name occurs in it once.
    /// </summary>
    private static string EveryFourLetterName()
    {
        // digits is used from index 1: digits[1..4] hold the current word as letter offsets, and
        // digits[0] stays 0 as the seed the first step copies.
        var digits = new int[5];
        var text = new StringBuilder();
        // Visit generates Lyndon words. t is the next position to fill and p is the length of the
        // current prefix's period.
        void Visit(int t, int p)
        {
            if (t > 4)
            {
                // Only words whose period divides 4 are written (p of 1, 2 or 4). Written in
                // order, they form the cyclic sequence. For example, AAAA writes "A", AAAB writes
                // "AAAB" and ABAB writes "AB", while period-3 words are skipped.
                if (4 % p == 0)
                {
                    text.Append(digits.Skip(1).Take(p).Select(d => (char)('A' + d)).ToArray());
                }
                return;
            }
            // Copying the letter one period back keeps period p. Each larger letter breaks the
            // repetition and makes the whole prefix the new period t.
            digits[t] = digits[t - p];
            Visit(t + 1, p);
            for (var d = digits[t - p] + 1; d < 26; d++)
            {
                digits[t] = d;
                Visit(t + 1, t);
            }
        }
        Visit(1, 1);
        // The cyclic sequence has 26^4 = 456,976 letters. Appending its first three letters makes
        // the names that wrap around its end appear in the plain string, giving 456,979 letters.
        return text.Append(text.ToString(0, 3)).ToString();
    }
}
