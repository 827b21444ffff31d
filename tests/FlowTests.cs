/*
 * Drives the whole match flow on the engine stubs. A server and a client start from their select
 * scenes, create, find, join and destroy matchmaker matches, and move through their states up to
 * GameOver. They then return when the game ends, Done is clicked or the server stops. The abstract
 * FlowTest records every StateEntered of the live switchers in Entered, and its helpers wait on
 * that list, the log or the shown screen lines. Setup helpers build on each other: ClientIn and
 * BothInGame start from ClientInLobby. The matchmaker fixtures go through Ask, each with its own
 * NetworkMatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Network.Messages;
using Network.Messages;
using Network.Scripts;
using Network.Scripts.Client;
using Network.Scripts.Components;
using Network.Scripts.NetworkMessaging.Messages;
using Network.Scripts.Server;
using Network.Scripts.Server.SceneControllers;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using NetworkManager = Network.Scripts.NetworkManager;

/// <summary>
/// The match flow of both sides: entered states ("S"/"C" + state) and matchmaker records.
/// </summary>
public abstract class FlowTest : GameTest
{
    /// <summary>
    /// Entries from both sides are kept in the order they fired, so a test can assert the
    /// interleaving, for example CLobby before SLobby.
    /// </summary>
    protected readonly List<string> Entered = new List<string>();
    /// <summary>
    /// Holds switchers that are already subscribed. A repeated Track then adds no second handler,
    /// which would record every entry twice, while a switcher created later still gets one.
    /// </summary>
    private readonly HashSet<object> _tracked = new HashSet<object>();

    /// <summary>
    /// Used where the side's switcher exists as soon as Start returns, so its first entries are
    /// recorded.
    /// </summary>
    protected void StartSide(string side)
    {
        Start(side);
        Track();
    }

    protected void Track()
    {
        if (ServerStateSwitcher.Instance != null && _tracked.Add(ServerStateSwitcher.Instance))
        {
            ServerStateSwitcher.Instance.StateEntered += (state, data) => Entered.Add("S" + state);
        }
        if (ClientStateSwitcher.Instance != null && _tracked.Add(ClientStateSwitcher.Instance))
        {
            ClientStateSwitcher.Instance.StateEntered += (state, data) => Entered.Add("C" + state);
        }
    }

    /// <summary>
    /// Counts are cumulative, so times lets a test wait for a repeat, such as a second CJoin after
    /// a game. With times 1, an earlier entry already satisfies the wait.
    /// </summary>
    protected void Reach(string state, int times = 1)
    {
        Until(() => Entered.Count(e => e == state) >= times);
    }

    protected bool Logged(string text)
    {
        // This is a substring search over the whole log, so text logged in any earlier step also
        // counts.
        return Log.ToString().Contains(text);
    }

    protected static bool Shown(string pattern)
    {
        // One matching shown line is enough; callers anchor their patterns with ^ and $ to match a
        // whole line.
        return Program.Show().Any(line => Regex.IsMatch(line, pattern));
    }

    /// <summary>
    /// A matchmaker request outside the game's managers (fixtures only).
    /// </summary>
    protected static T Ask<T>(Func<NetworkMatch, Action<T>, Coroutine> request) where T : class
    {
        T result = null;
        // Each request gets a fresh NetworkMatch on its own GameObject. A null answer leaves
        // result null, so the wait does not end on it.
        request(new GameObject("Matchmaker").AddComponent<NetworkMatch>(), r => result = r);
        Until(() => result != null);
        return result;
    }

    protected static MatchInfo NewMatch(string name)
    {
        // Creates an advertised match for 20 players with no password or addresses, elo 0 and
        // request domain 1; only the MatchInfo is passed back.
        return Ask<MatchInfo>((m, done) => m.CreateMatch(name, 20, true, "", "", "", 0, 1, (ok, info, match) => done(match)));
    }

    protected static List<MatchInfoSnapshot> Matches(string name)
    {
        // Lists the first page of up to 100 matches, private ones included; the tests pass an
        // empty name to list every match.
        return Ask<List<MatchInfoSnapshot>>((m, done) => m.ListMatches(0, 100, name, false, 0, 1, (ok, info, list) => done(list)));
    }

    protected static void DestroyMatch(MatchInfo match)
    {
        // The info text is awaited only to know the answer arrived; success is not checked.
        Ask<string>((m, done) => m.DestroyMatch(match.networkId, 1, (ok, info) => done(info)));
    }

    protected static void MatchmakerBroken()
    {
        // GetTempFileName creates an empty file and returns its path, so the variable names a file
        // rather than a folder.
        Environment.SetEnvironmentVariable("MATCHMAKER_DIR", Path.GetTempFileName());
    }

    protected static void ServerEntered(string state)
    {
        // The server broadcasts this as its own entered state; the client in Ready moves on when
        // the state is Game.
        ServerMessageManager.Instance.SendNetworkMessageToAll(new EnteredStateMessage { EnteredState = state });
    }

    /// <summary>
    /// Client scenes joined to DevMatch, served by the server managers; the client ends in Lobby.
    /// </summary>
    protected void ClientInLobby()
    {
        StartSide("Client");
        // The client starts looking for DevMatch first, and only then is the match served, so the
        // join succeeds on a later attempt.
        ServeDevMatch();
        Reach("CLobby");
    }

    protected void ClientIn(ClientStates state)
    {
        ClientInLobby();
        // Completing Lobby moves the client to Ready, and Game also needs the server's broadcast.
        // Any requested state other than Game stops at Ready.
        ClientStateController.Instance.SetStateCompleted(ClientStates.Lobby);
        Reach("CReady");
        if (state == ClientStates.Game)
        {
            ServerEntered("Game");
            Reach("CGame");
        }
    }

    /// <summary>
    /// The client's scenes, the server's managers and state machine with blank scene paths.
    /// </summary>
    protected void BothInGame()
    {
        ClientInLobby();
        var go = NetworkManager.Instance.gameObject;
        // The server side is added to the client's NetworkManager object after the client reached
        // Lobby, so every S entry follows CLobby.
        go.AddComponent<ServerStateSwitcher>();
        go.AddComponent<ServerStateController>();
        Track();
        // The server is moved to Lobby directly instead of through CreateMatch.
        ServerStateSwitcher.Instance.ChangeState(ServerStates.Lobby);
        Reach("SLobby");
        // The client's Lobby completion is what carries both sides into Game.
        ClientStateController.Instance.SetStateCompleted(ClientStates.Lobby);
        Reach("SGame");
        Reach("CGame");
    }
}

public class FlowTests : FlowTest
{
    [Theory]
    [InlineData("Server")]
    [InlineData("Client")]
    public void SelectButtonLoadsTheConfiguredScene(string side)
    {
        // Start is called without Track, because only the loaded scene and the managers object are
        // checked.
        Start(side);

        Assert.Equal(1, SceneManager.sceneCount);
        Assert.Equal(side, SceneManager.GetSceneAt(0).path);
        Assert.True(GameObject.Find(side + "Managers") != null);
    }

    [Fact]
    public void DevMatchReplacesTheLeftoverAndServerEntersLobby()
    {
        // The leftover exists before the server starts, so the server must replace it rather than
        // reuse it.
        var leftover = NewMatch("DevMatch");

        StartSide("Server");
        Reach("SLobby");

        // Exactly one DevMatch remains. It is a new match, and it is the one the NetworkManager
        // holds.
        var match = Assert.Single(Matches("DevMatch"));
        Assert.NotEqual(leftover.networkId, match.networkId);
        Assert.Equal(match.networkId, NetworkManager.Instance.matchInfo.networkId);
        Assert.True(ServerNetworkManager.Instance.IsServerStarted);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UniqueMatchIsServedAndNamedInLobbyOrItsErrorShown(bool fails)
    {
        if (fails)
        {
            MatchmakerBroken();
        }
        // The CreateMatch scene is built here with two Text components wired into the controller's
        // fields, so its messages reach the shown lines.
        EngineHost.RegisterScene("CreateMatch", () =>
        {
            var scene = new GameObject("CreateMatch").AddComponent<ServerCreateMatchSceneController>();
            EngineHost.SetField(scene, "_processingText", new GameObject("Processing").AddComponent<Text>());
            EngineHost.SetField(scene, "_errorText", new GameObject("Error").AddComponent<Text>());
        });

        StartSide("Server");

        if (fails)
        {
            // On failure the error line appears, no processing line is shown, and the server never
            // leaves CreateMatch.
            Until(() => Shown("^Error: Failed to create match: Matchmaker folder"));
            Assert.False(Shown("^Processing"));
            Assert.Equal(new[] { "SCreateMatch" }, Entered);
            return;
        }
        // On success the shown name is four uppercase letters, matches the server's MatchName and
        // is the listed match being served.
        Until(() => Shown("^MatchName: [A-Z]{4}$"));
        var name = ServerNetworkManager.Instance.MatchName;
        Assert.True(Shown("^MatchName: " + name + "$"));
        Assert.Equal(NetworkManager.Instance.matchInfo.networkId, Assert.Single(Matches(name)).networkId);
        Assert.Equal("SLobby", Entered.Last());
    }

    [Fact]
    public void ClientJoinsTheOneDevMatchAndEntersLobby()
    {
        StartSide("Client");
        // With no DevMatch the client logs a miss and keeps looking. Two leftovers then give the
        // multiple-matches log, and it joins only after both are gone and one is served.
        Until(() => Logged("No match found for: DevMatch."));
        var leftovers = new[] { NewMatch("DevMatch"), NewMatch("DevMatch") };
        Until(() => Logged("Found multiple matches: DevMatch"));
        Array.ForEach(leftovers, DestroyMatch);
        ServeDevMatch();
        Reach("CLobby");

        Assert.True(Logged("Found and joined match: DevMatch."));
        // The join registers exactly one player on the server.
        Assert.Single(ServerPlayerManager.Instance.Players);
    }

    [Fact]
    public void ReadyClientAndServerEnterGame()
    {
        BothInGame();

        // The client reaches Lobby before the server is added, and both enter Game only after the
        // client's Ready.
        Assert.Equal(new[] { "CJoin", "CLobby", "SLobby", "CReady", "SGame", "CGame" }, Entered);
        Assert.Equal(ServerPlayerStates.Ready, ServerPlayerManager.Instance.Players.Single().State);
        Assert.True(GameObject.Find("Movement") != null);
    }

    [Fact]
    public void ServerSendsGameOverStopsAndReturnsToCreateMatch()
    {
        StartSide("Server");
        Reach("SLobby");
        JoinDevMatch();
        var connected = false;
        ClientNetworkManager.Instance.ClientConnected += () => connected = true;
        Until(() => connected && ServerPlayerManager.Instance.Players.Count == 1);
        GameOverMessage gameOver = null;
        ClientMessageManager.Instance.TryAddListener<GameOverMessage>(m => gameOver = (GameOverMessage)m);
        // The loadout is sent before Ready; the game-over message must echo its RebudgetCount of
        // 2.
        ClientMessageManager.Instance.SendNetworkMessageToServer(new LoadoutMessage { Loadout = new Player.Loadout { RebudgetCount = 2 } });
        ClientMessageManager.Instance.SendNetworkMessageToServer(new EnteredStateMessage { EnteredState = "Ready" });
        Reach("SGame");
        // 0.01 minutes is 0.6 s, so the game ends soon after SGame.
        EngineHost.SetField(One<FormManager>(), "_gameLengthMinutes", 0.01f);
        var stoppedAt = 0f;
        ServerNetworkManager.Instance.ServerStopped += () => stoppedAt = Time.time;

        Until(() => gameOver != null);
        Assert.Equal(Team.A, gameOver.PlayerTeam);
        Assert.Equal(2, gameOver.PlayerLoadout.RebudgetCount);
        Reach("SGameOver");
        var overAt = Time.time;
        // The first SCreateMatch came on start, so the second one marks the return after game
        // over.
        Reach("SCreateMatch", 2);
        // The server must stop about 10 s after game over was reached, within 0.1 s either way;
        // overAt is read when Reach returns.
        Assert.InRange(stoppedAt - overAt, 9.9f, 10.1f);
        Assert.True(Logged("Match Destroyed. \nSuccess: True"));
    }

    [Theory]
    [InlineData(Team.A, 5f, 3f, true)]
    [InlineData(Team.B, 3f, 3f, false)]
    public void ClientShowsItsResultAndDoneReturnsToJoin(Team team, float budgetA, float budgetB, bool victory)
    {
        ClientIn(ClientStates.Game);
        ServerMessageManager.Instance.SendNetworkMessageToAll(new FavourUsageMessage { FormType = FormSubmitBox.SubmitType.Rebudget, DidSuccessfullyCallIn = true });
        ServerMessageManager.Instance.SendNetworkMessageToAll(new GameOverMessage
        {
            TeamABudget = budgetA, TeamBBudget = budgetB, PlayerTeam = team,
            PlayerLoadout = new Player.Loadout { OfficeResupplyCount = 1, InterspionageCount = 1 }
        });
        Reach("CGameOver");
        // One more frame runs so the result screen is filled before the shown lines are read.
        EngineHost.Frame();

        Assert.Equal(victory, Shown("^Victory: Victory!$"));
        Assert.Equal(!victory, Shown("^Defeat: Defeat.$"));
        Assert.True(Shown("^Bonus: " + (victory ? 10 : 0) + "$"));
        Assert.True(Shown("^FormsFiled: 0$") && Shown("^FavoursCalledIn: 1$") && Shown("^FavoursWasted: 2$"));

        // Clicking Done returns to Join, which is the client's second entry into Join.
        Do("click Done");
        Reach("CJoin", 2);
        Assert.True(GameObject.Find("Join") != null);
    }

    [Theory]
    [InlineData(ClientStates.Ready)]
    [InlineData(ClientStates.Game)]
    public void LostServerReturnsClientToJoinAndServerDropsPlayer(ClientStates state)
    {
        ClientIn(state);
        Assert.Single(ServerPlayerManager.Instance.Players);

        // Stopping the server while the client is in Ready or Game must send the client back to
        // Join and drop its player.
        ServerNetworkManager.Instance.StopServer();
        Reach("CJoin", 2);

        Assert.Empty(ServerPlayerManager.Instance.Players);
        Assert.True(Logged("Removed player for connection"));
    }

    [Fact]
    public void AdditiveSceneLoaderLoadsItsSceneOnce()
    {
        var builds = 0;
        EngineHost.RegisterScene("Extra", () => builds++);
        EngineHost.RegisterScene("Host", () =>
        {
            // Two loaders in Host both name Extra, yet Extra must be built once and listed once
            // after Host.
            for (var i = 0; i < 2; i++)
            {
                EngineHost.SetField(new GameObject("Loader").AddComponent<AdditiveSceneLoader>(), "_loadSceneName", "Extra");
            }
        });

        SceneManager.LoadScene("Host");
        EngineHost.Frame();

        Assert.Equal(1, builds);
        Assert.Equal(new[] { "Host", "Extra" }, Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).path));
    }

    [Fact]
    public void DestroyAllDestroysEveryMatchOfTheNameAndReportsMissingOnes()
    {
        new GameObject("Net").AddComponent<NetworkManager>();
        NewMatch("Old");
        NewMatch("Old");
        var other = NewMatch("Other");
        var results = new List<(bool ok, List<string> infos, int destroyed)>();
        // Both DestroyAll routines run at once, and results are added in the order they finish.
        for (var i = 0; i < 2; i++)
        {
            Routine(MatchMakingUtility.DestroyAllCoroutine("Old", (ok, infos, destroyed) => results.Add((ok, infos, destroyed.Count))));
        }
        Until(() => results.Count == 2);

        // The first to finish destroyed both Old matches. The other routine listed them too, but
        // each destroy failed because they were already gone, so it reports failure, none
        // destroyed and one info per match.
        Assert.True(results[0].ok);
        Assert.Equal(2, results[0].destroyed);
        Assert.Equal(2, results[0].infos.Count);
        Assert.False(results[1].ok);
        Assert.Equal(0, results[1].destroyed);
        Assert.Equal(2, results[1].infos.Count);
        Assert.All(results[1].infos, info => Assert.StartsWith("Failed to destroy match: Old.", info));
        // The match with another name is left untouched.
        Assert.Equal(other.networkId, Assert.Single(Matches("")).networkId);
    }

    [Fact]
    public void MatchNamesAreUppercaseLetters()
    {
        // Every character must be an uppercase letter, so lowercase and digits are rejected. '@'
        // sits just before 'A' in ASCII and probes the lower bound.
        Assert.True(MatchMakingUtility.IsMatchNameValid("ABCZ"));
        Assert.False(MatchMakingUtility.IsMatchNameValid("ABcD"));
        Assert.False(MatchMakingUtility.IsMatchNameValid("AB1D"));
        Assert.False(MatchMakingUtility.IsMatchNameCharValid('@'));
    }
}
