/*
 * Runs the example's gameplay end to end, through the phone's messages and through a keyboard
 * player. GameplayTest serves the server's Game with a phone that joined DevMatch on the shared
 * NetworkManager, optionally with a loadout and a second phone. It also collects the messages the
 * phone hears in Heard, and drives the avatar the way the phone does: Tap sends button messages,
 * while PickUp, Bring and File carry the stamp and forms around. For tests without a network it
 * builds a player like the example's prefab on a floor and reaches it with hand-made collisions
 * and key presses. GameplayTests cover the lobby, filing, favours, controls, SUGAR lists, script
 * order, listener routing across a reconnect, the dev loadout and collision layers.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network.Client;
using Assets.Scripts.Network.Messages;
using ExecutionOrderAttributes.Example;
using Network.Client;
using Network.Client.Input;
using Network.Client.SceneSetupControllers;
using Network.Messages;
using Network.Scripts.Client;
using Network.Scripts.NetworkMessaging;
using Network.Scripts.NetworkMessaging.Messages;
using Network.Scripts.Server;
using Network.Server;
using Player;
using Player.Input;
using PlayGen.SUGAR.Unity;
using SUGAR.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using NetworkManager = Network.Scripts.NetworkManager;
using NetworkMessage = Network.Scripts.NetworkMessaging.NetworkMessage;
using Object = UnityEngine.Object;
using SubmitType = FormSubmitBox.SubmitType;

/// <summary>
/// Shared helpers of the gameplay tests: the server's game with a phone, the phone's messages,
/// contacts and a keyboard player built like the example's player prefab.
/// </summary>
public abstract class GameplayTest : GameTest
{
    /// <summary>
    /// Messages the phone receives for the types passed to Listen, in arrival order; a new list for
    /// each test instance.
    /// </summary>
    protected readonly List<NetworkMessage> Heard = new List<NetworkMessage>();

    /// <summary>
    /// A second phone that reports Ready as soon as it connects.
    /// </summary>
    private class Opponent : UnityEngine.Networking.NetworkManager
    {
        /// <summary>
        /// Reports Ready straight over its raw connection as soon as it connects, bypassing the
        /// client message manager.
        /// </summary>
        public override void OnClientConnect(NetworkConnection conn) =>
            conn.Send(1000, new EnteredStateMessage { EnteredState = "Ready" });
    }

    /// <summary>
    /// Returns the server-side connection of the one phone, once the server sits in Lobby and the
    /// phone's player is registered.
    /// </summary>
    protected static NetworkConnection ServeLobby()
    {
        Start("Server");
        Until(() => ServerStateSwitcher.Instance.State == ServerStates.Lobby && ServerNetworkManager.Instance.IsServerStarted);
        JoinDevMatch();
        return PhoneConnected();
    }

    protected static NetworkConnection PhoneConnected()
    {
        // The flag is set only by a ClientConnected raised after this subscription, so this call
        // must come before that event fires. Each call adds one more handler, and none is ever
        // removed.
        var connected = false;
        ClientNetworkManager.Instance.ClientConnected += () => connected = true;
        Until(() => connected && ServerPlayerManager.Instance.Players.Count == 1);
        return ServerPlayerManager.Instance.Players[0].Connection;
    }

    /// <summary>
    /// The example's server in Game with the phone on team A (and an opponent on team B).
    /// </summary>
    protected static ServerGamePlayer ServeGame(Loadout loadout = null, bool opponent = false)
    {
        ServeLobby();
        if (loadout != null)
        {
            // Sent before Ready, so the server holds the loadout before the game starts.
            Send(new LoadoutMessage { Loadout = loadout });
        }
        if (opponent)
        {
            // The second phone lives on the same persistent object and joins through the match
            // info the shared NetworkManager already holds.
            NetworkManager.Instance.gameObject.AddComponent<Opponent>().StartClient(NetworkManager.Instance.matchInfo);
            Until(() => ServerPlayerManager.Instance.Players.Count == 2);
        }
        Send(new EnteredStateMessage { EnteredState = "Ready" });
        // Game has started once FormManager exists and every game player, the opponent included,
        // has an avatar.
        Until(() => FormManager.Instance != null && ServerGamePlayerManager.Instance.Players.All(p => p.Avatar != null));
        // Set after the game starts, through the private field _gameLengthMinutes.
        EngineHost.SetField(FormManager.Instance, "_gameLengthMinutes", 10f);
        return ServerGamePlayerManager.Instance.Players.Single(p => p.Team == Team.A);
    }

    /// <summary>
    /// The server managers of a client test, with the game players.
    /// </summary>
    protected static void ServeGamePlayers()
    {
        // The client's scenes are already loaded, so only the server side is added: the DevMatch
        // managers plus the state switcher and game players the lobby needs.
        ServeDevMatch();
        NetworkManager.Instance.gameObject.AddComponent<ServerStateSwitcher>();
        NetworkManager.Instance.gameObject.AddComponent<ServerGamePlayerManager>();
    }

    protected static void Send(NetworkMessage message) => ClientMessageManager.Instance.SendNetworkMessageToServer(message);

    /// <summary>
    /// An instance method because Heard belongs to the test instance.
    /// </summary>
    protected void Listen<T>() where T : NetworkMessage, new() => ClientMessageManager.Instance.TryAddListener<T>(Heard.Add);

    /// <summary>
    /// Throws if no object has that name, which makes a missing UI element fail the test at once.
    /// </summary>
    protected static T Named<T>(string name) => GameObject.Find(name).GetComponent<T>();

    /// <summary>
    /// A static box, out of everyone's way unless it is placed.
    /// </summary>
    protected static GameObject Block(string name, int layer, float x = 0, float y = -100, float z = 0)
    {
        // The layer decides how the player reacts to this block, and the default y of -100 keeps
        // it far below everything until it is moved.
        var block = new GameObject(name) { layer = layer };
        block.transform.position = new Vector3(x, y, z);
        block.AddComponent<BoxCollider>();
        return block;
    }

    /// <summary>
    /// No physics step runs: the target's scripts get OnCollisionEnter with one contact at the
    /// target's own position and the given normal.
    /// </summary>
    protected static void Touch(Component target, GameObject other, Vector3 normal) => target.gameObject.SendMessage("OnCollisionEnter",
        new Collision(other.GetComponent<Collider>(), new ContactPoint(target.transform.position, normal)));

    /// <summary>
    /// A phone button pressed and let go, as the phone sends it.
    /// </summary>
    protected static void Tap(string button)
    {
        Send(new ButtonMessage { Name = button, State = ButtonMessage.States.Down });
        Send(new ButtonMessage { Name = button, State = ButtonMessage.States.Up });
    }

    /// <summary>
    /// Drops what the avatar carries, places the avatar behind the item facing it, and picks the
    /// item up with Interact.
    /// </summary>
    protected static void PickUp(PlayerController avatar, Component item)
    {
        // Drops the current item first, then gives it half a second to fall clear so that the next
        // Interact does not catch it again.
        if (avatar.IsCarryingItem)
        {
            Tap("Interact");
            Until(() => !avatar.IsCarryingItem);
            EngineHost.RunFor(0.5f);
        }
        // The avatar stands 1.2 units behind on z and half a unit up, facing +z, so the item lies
        // in front of it within reach.
        avatar.transform.position = item.transform.position + new Vector3(0, 0.5f, -1.2f);
        avatar.transform.rotation = Quaternion.identity;
        Tap("Interact");
        // A FixedJoint on the item is how the test knows that it is carried.
        Until(() => item.GetComponent<FixedJoint>() != null);
    }

    /// <summary>
    /// Moves the avatar over the floor so that what it carries comes to the point.
    /// </summary>
    protected static void Bring(PlayerController avatar, Component carried, Vector3 point)
    {
        // Only x and z change, so the carried item keeps its height. For example, carried at (2,
        // 1, 3) and a target of (5, 0, 3), the avatar moves by (3, 0, 0).
        var offset = point - carried.transform.position;
        avatar.transform.position += new Vector3(offset.x, 0, offset.z);
        // One frame lets the joint carry the item along with the avatar.
        EngineHost.Frame();
    }

    /// <summary>
    /// Inks the stamp at the pot, stamps the form with it, and holds the form in the named box for
    /// the submit time.
    /// </summary>
    protected static void File(PlayerController avatar, Form form, string box)
    {
        var stamp = One<Stamp>();
        PickUp(avatar, stamp);
        // Touching the pot inks the stamp; the second move brings it to the same spot in front of
        // the form that StampForm uses.
        Bring(avatar, stamp, GameObject.Find("InkPot").transform.position);
        Bring(avatar, stamp, form.transform.position + new Vector3(0, 0, -1.15f));
        // Picking up the form also drops the stamp.
        PickUp(avatar, form);
        Bring(avatar, form, GameObject.Find(box).transform.position);
        // 2.1 s covers the submit time that UnstampedFormWaitsInTheBoxUntilStamped measures.
        EngineHost.RunFor(2.1f);
    }

    protected static bool AtSpawner(Component item, string spawner)
    {
        var (at, spawn) = (item.transform.position, GameObject.Find(spawner).transform.position);
        // Height is ignored and x and z must match exactly, so this holds only for a form put back
        // precisely on the spawner.
        return at.x == spawn.x && at.z == spawn.z;
    }

    protected static Form SpawnedForm(string spawner)
    {
        // The scene is ready once it holds exactly two forms; Single below then throws unless
        // exactly one of them sits on the spawner.
        Until(() => Object.FindObjectsOfType<Form>().Length == 2);
        return Object.FindObjectsOfType<Form>().Single(f => AtSpawner(f, spawner));
    }

    /// <summary>
    /// A player like the example's prefab, driven by the keyboard, on a floor.
    /// </summary>
    protected static PlayerController Player()
    {
        // A 30 by 30 floor, one unit thick, whose top lies at y 0.
        Block("Floor", 0, 0, -0.5f).GetComponent<BoxCollider>().size = new Vector3(30, 1, 30);
        var go = new GameObject("Player");
        go.transform.position = new Vector3(0, 1, 0);
        go.AddComponent<KeyboardPlayerInputController>();
        var player = go.AddComponent<PlayerController>();
        // The two-unit-high body centred at y 1 stands on the floor.
        go.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        var area = new GameObject("PickupArea");
        var power = new GameObject("Power");
        area.transform.SetParent(go.transform);
        area.transform.localPosition = new Vector3(0, 0, 1);
        // A trigger one unit in front of the body that finds pickupables; it also serves as the
        // hands below.
        area.AddComponent<BoxCollider>().isTrigger = true;
        power.transform.SetParent(go.transform);
        // Wires the private fields of PlayerController that the prefab would set, before its first
        // frame runs.
        EngineHost.SetField(player, "_pickupArea", area.AddComponent<DetectionArea>());
        EngineHost.SetField(player, "_powerSlider", power.AddComponent<Slider>());
        EngineHost.SetField(player, "_hands", area.transform);
        EngineHost.Frame();
        return player;
    }

    /// <summary>
    /// A pickupable in front of the player, within its reach.
    /// </summary>
    protected static GameObject Item(string name, PlayerController player)
    {
        // Layer 8, as the pickup tests use.
        var item = Block(name, 8);
        // 1.2 units in front and at y 0.5 for a player at y 1, so the unit box rests on the floor
        // and overlaps the pickup area.
        item.transform.position = player.transform.position + player.transform.forward * 1.2f + new Vector3(0, -0.5f, 0);
        item.AddComponent<Pickupable>();
        return item;
    }

    protected static void Press(KeyCode key)
    {
        // The key is held for exactly one frame, so it reads as a single press.
        EngineHost.SetKey(key, true);
        EngineHost.Frame();
        EngineHost.SetKey(key, false);
        // 0.1 s more lets the press take effect before the caller checks the state.
        EngineHost.RunFor(0.1f);
    }

    /// <summary>
    /// Full speed: the start speed plus the acceleration for a second of straight movement.
    /// </summary>
    protected static void Run(string axis, float value)
    {
        EngineHost.SetAxis(axis, value);
        EngineHost.RunFor(1f);
    }
}

public class GameplayTests : GameplayTest
{
    [Fact]
    public void LobbySignsInJoinsATeamTradesFavoursAndHandsTheLoadoutToTheServer()
    {
        Start("Client");
        ServeGamePlayers();
        Until(() => GameObject.Find("SignIn") != null);
        // An empty name must fail to sign in.
        Do("type Name");
        Do("click SignIn");
        Assert.Contains("Failed to login", Log.ToString());
        Do("type Name Alice");
        Do("click SignIn");
        Until(() => GameObject.Find("Accounting") != null);
        Do("click Accounting");
        Until(() => GameObject.Find("Give") != null);
        Do("type GiveAmount 7");
        Do("click Give");
        Do("click Take");
        Do("click Take");
        Do("click Interspionage");
        // After giving 7, taking twice and buying Interspionage once, the lobby shows 5 user
        // favours, 4 group favours and one Interspionage.
        Assert.Equal(new[] { "5", "4", "1" }, new[] { "UserFavours", "GroupFavours", "InterspionageCount" }.Select(t => Named<Text>(t).text));
        // Closing the lobby hands the loadout to the server, which also gets the signed-in name.
        Do("click Close");
        Until(() => ServerGamePlayerManager.Instance.Players.Single().Loadout.InterspionageCount == 1);
        Assert.Equal("Alice", ServerGamePlayerManager.Instance.Players.Single().Name);
    }

    [Fact]
    public void FormRoundAddsToTheBudgetAndCountsTheFiler()
    {
        var avatar = ServeGame().Avatar;
        // The client's state switcher and stats manager go on the shared object, so the phone side
        // counts the filing.
        NetworkManager.Instance.gameObject.AddComponent<ClientStateSwitcher>();
        NetworkManager.Instance.gameObject.AddComponent<PlayerStatsManager>();
        var form = SpawnedForm("FormsA");
        File(avatar, form, "DepartmentA");
        // DepartmentA adds 2 to the starting budget of 1, and the budget text shows the same 3
        // million.
        Assert.Equal(3f, FormManager.Instance.TeamABudget);
        Assert.Equal("$ 3 million", Named<Text>("BudgetA").text);
        // A filed form goes back to its spawner, exactly on its x and z.
        Assert.True(AtSpawner(form, "FormsA"));
        Until(() => PlayerStatsManager.Instance.FiledFormsCount == 1);
    }

    [Fact]
    public void FavoursAreCalledInAndTakeEffectWhenFiled()
    {
        var loadout = new Loadout { OfficeResupplyCount = 2, InterspionageCount = 1, DiplomaticMissionCount = 1, RebudgetCount = 1 };
        // Some favours act on the other team, so an opponent on team B is needed.
        var avatar = ServeGame(loadout, opponent: true).Avatar;
        Listen<FavourUsageMessage>();
        Listen<LoadoutMessage>();
        Send(new CallInFavourMessage { FavourType = SubmitType.OfficeResupply });
        Send(new CallInFavourMessage { FavourType = SubmitType.OfficeResupply });
        // Every call in draws one FavourUsageMessage and one LoadoutMessage, so two calls make 4
        // heard messages and the three below bring the total to 10.
        Until(() => Heard.Count == 4);
        // The first OfficeResupply call reports success and the second does not, and the loadouts
        // that follow carry counts of 1 and then 0.
        Assert.Equal(new[] { true, false }, Heard.OfType<FavourUsageMessage>().Select(m => m.DidSuccessfullyCallIn));
        Assert.Equal(new[] { 1, 0 }, Heard.OfType<LoadoutMessage>().Select(m => m.Loadout.OfficeResupplyCount));
        foreach (var type in new[] { SubmitType.Rebudget, SubmitType.DiplomaticMission, SubmitType.Interspionage })
        {
            Send(new CallInFavourMessage { FavourType = type });
        }
        Until(() => Heard.Count == 10);
        Assert.All(new[] { "OfficeResupplyA", "RebudgetA", "DiplomaticMissionA", "InterspionageA" }, box => Assert.True(Named<FormSubmitBox>(box).IsActive));

        var form = SpawnedForm("FormsA");
        File(avatar, form, "OfficeResupplyA");
        var area = GameObject.Find("ResupplyB").transform.position;
        // Filing into OfficeResupplyA leaves 5 forms within 2 units on x and z of ResupplyB.
        Assert.Equal(5, Object.FindObjectsOfType<Form>().Count(f => Mathf.Abs(f.transform.position.x - area.x) <= 2 && Mathf.Abs(f.transform.position.z - area.z) <= 2));
        // Each favour box turns off again after one filing.
        Assert.False(Named<FormSubmitBox>("OfficeResupplyA").IsActive);
        File(avatar, form, "RebudgetA");
        // From budgets of 1 and 1, Rebudget leaves team A at 2 and team B at 0.
        Assert.Equal((2f, 0f), (FormManager.Instance.TeamABudget, FormManager.Instance.TeamBBudget));
        Assert.False(Named<FormSubmitBox>("RebudgetA").IsActive);
        File(avatar, form, "InterspionageA");
        // After Interspionage, filing into team B's department box sends the form back to FormsA.
        File(avatar, form, "DepartmentB");
        Assert.True(AtSpawner(form, "FormsA"));
        File(avatar, form, "DiplomaticMissionA");
        var opponent = ServerGamePlayerManager.Instance.Players.Single(p => p.Team == Team.B);
        // DiplomaticMission disables the opponent and its avatar.
        Assert.True(opponent.IsDisabled && !opponent.Avatar.enabled);
        EngineHost.RunFor(29.5f);
        Assert.True(opponent.IsDisabled);
        // Still disabled 29.5 s after filing and enabled again one second later.
        EngineHost.RunFor(1f);
        Assert.True(!opponent.IsDisabled && opponent.Avatar.enabled);
    }

    [Fact]
    public void PhoneControlsMoveJumpPickUpThrowAndFellTheAvatar()
    {
        var avatar = ServeGame().Avatar;
        var stick = new GameObject("Movement");
        stick.AddComponent<Joystick.Joystick>();
        // Builds the phone's joystick and buttons in this test, wiring their private input names,
        // so that drag and click commands reach the server as phone input.
        EngineHost.SetField(stick.AddComponent<ClientJoystickInputMessenger>(), "_inputName", "Movement");
        foreach (var name in new[] { "Jump", "Interact" })
        {
            EngineHost.SetField(new GameObject(name).AddComponent<ClientButtonInputMessenger>(), "_inputName", name);
        }

        var x = avatar.transform.position.x;
        // A 150-unit drag to the right moves the avatar more than one unit along x.
        Do("drag Movement 150 0");
        Until(() => avatar.transform.position.x > x + 1);
        Do("release Movement");
        Do("click Jump");
        Until(() => avatar.transform.position.y > 1.5f);
        Until(() => avatar.CurrentState == PlayerController.State.Moving);
        // After the jump the avatar lands back at y 1, where it started.
        Assert.Equal(1f, avatar.transform.position.y, 3);

        var near = SpawnedForm("FormsA").GetComponent<Pickupable>();
        var far = One<Stamp>().GetComponent<Pickupable>();
        // The form is one unit ahead and the stamp 1.6 units ahead, so Interact must choose the
        // nearer one.
        near.transform.position = avatar.transform.position + avatar.transform.forward + new Vector3(0, -0.5f, 0);
        far.transform.position = avatar.transform.position + avatar.transform.forward * 1.6f + new Vector3(0, -0.5f, 0);
        EngineHost.Frame();
        Do("click Interact");
        Until(() => avatar.IsCarryingItem);
        // The carried form is no longer pickupable, while the stamp still is.
        Assert.True(!near.IsPickupable && far.IsPickupable);
        // Holding Interact charges a throw; its power slider appears and must pass 0.3 before
        // release.
        Do("drag Interact 0 0");
        var power = avatar.GetComponentsInChildren<Slider>(true)[0];
        Until(() => power.gameObject.activeSelf && power.value > 0.3f);
        Do("release Interact");
        var body = near.GetComponent<Rigidbody>();
        // Release throws the form at more than 3 units per second horizontally and hides the
        // slider.
        Until(() => !avatar.IsCarryingItem && new Vector2(body.velocity.x, body.velocity.z).magnitude > 3);
        Assert.False(power.gameObject.activeSelf);
        Until(() => body.velocity.Equals(Vector3.zero));
        // The thrown form comes to rest on the floor at y 0.5.
        Assert.Equal(0.5f, body.position.y, 3);

        // Places the form 3.5 units ahead, so running forward hits it hard enough to fell the
        // avatar.
        near.transform.position = avatar.transform.position + new Vector3(0, -0.5f, 3.5f);
        Do("drag Movement 0 150");
        Until(() => avatar.CurrentState == PlayerController.State.FallingOver);
        Do("release Movement");
        // Releasing the stick is what moves it from falling over to awaiting getting up; a new
        // drag gets it up.
        Until(() => avatar.CurrentState == PlayerController.State.AwaitingGetUp);
        Do("drag Movement 150 0");
        Until(() => avatar.CurrentState == PlayerController.State.Moving);
    }

    [Fact]
    public void KeyboardDrivesThePlayerTheSameWay()
    {
        var player = Player();
        var x = player.transform.position.x;
        Run("Horizontal", 1);
        // One second of input covers more than one unit.
        Assert.True(player.transform.position.x > x + 1);
        EngineHost.SetAxis("Horizontal", 0);
        Press(KeyCode.Return);
        Assert.Equal(PlayerController.State.Jumping, player.CurrentState);
        Until(() => player.CurrentState == PlayerController.State.Moving);
        var item = Item("Item", player);
        Press(KeyCode.Space);
        Assert.True(player.IsCarryingItem);
        EngineHost.SetKey(KeyCode.Space, true);
        // Holding Space for a second charges the throw past 0.2; the keyboard threshold here is
        // lower than the phone's.
        EngineHost.RunFor(1f);
        var power = player.GetComponentsInChildren<Slider>(true)[0];
        Assert.True(power.gameObject.activeSelf && power.value > 0.2f);
        EngineHost.SetKey(KeyCode.Space, false);
        EngineHost.RunFor(0.1f);
        var velocity = item.GetComponent<Rigidbody>().velocity;
        // A release gives the item more than 2 units per second horizontally.
        Assert.True(!player.IsCarryingItem && new Vector2(velocity.x, velocity.z).magnitude > 2);
    }

    [Fact]
    public void SugarListButtonsLogTheirLists()
    {
        Start("Client");
        // Opens the SUGAR sign-in panel so that the type and click commands below find its fields.
        SUGARManager.Account.DisplayLogInPanel(signedIn => { });
        Do("type Name Alice");
        Do("click SignIn");
        // Joins group 1, whose name the group list titles below expect to be Accounting.
        SUGARManager.UserGroup.AddGroup(1, false, true, joined => { });
        var lists = new (System.Type, string)[]
        {
            (typeof(SUGARShowUserAchievements), "Achievements of Alice:"), (typeof(SUGARShowUserSkills), "Skills of Alice:"),
            (typeof(SUGARShowGroupAchievements), "Achievements of Accounting:"), (typeof(SUGARShowGroupSkills), "Skills of Accounting:"),
            (typeof(SUGARShowLeaderboard), "Most Forms Filed (Top):")
        };
        foreach (var (type, title) in lists)
        {
            // Each show component sits on a new button named after its type, so the click command
            // finds it by that name.
            var button = new GameObject(type.Name);
            button.AddComponent<Button>();
            var show = button.AddComponent(type);
            if (show is SUGARShowLeaderboard)
            {
                // The leaderboard component needs the token of the leaderboard it lists.
                EngineHost.SetField(show, "_token", "forms_filed");
            }
            Do("click " + type.Name);
            Assert.Contains(title, Log.ToString());
        }
    }

    [Fact]
    public void ExampleScriptsRunInTheirDeclaredOrder()
    {
        var go = new GameObject("Scripts");
        // Added out of order, so the log order must come from the scripts' declared execution
        // order, not from the order they were added.
        go.AddComponent<Script4>();
        go.AddComponent<Script3>();
        go.AddComponent<Script1>();
        go.AddComponent<Script2>();
        EngineHost.Frame();
        // Keeps only the log lines that begin with "[Log] " and drops that six-character prefix.
        Assert.Equal("First Second Third Fourth", string.Join(" ", Log.ToString().Split('\n').Select(l => l.Trim())
            .Where(l => l.StartsWith("[Log] ")).Select(l => l.Substring(6))));
    }

    private class SameNumber : NetworkMessage
    {
        /// <summary>
        /// Shares its message type number with ExitedStateMessage, so registering it must be
        /// refused.
        /// </summary>
        public override short MessageType => 1001;
    }

    [Fact]
    public void MessageListenersServeAllThenOneConnectionAndFollowTheConnection()
    {
        var connection = ServeLobby();
        var server = ServerMessageManager.Instance;
        var heard = new List<string>();
        server.TryAddListener<ExitedStateMessage>(connection.connectionId, m => heard.Add("one"));
        // A listener for every connection, added after the one for the phone's connection.
        server.TryAddListener<ExitedStateMessage>(m => heard.Add("all"));
        Assert.False(server.TryAddListener<SameNumber>(m => { }));
        Assert.Contains("same MessageType number: 1001", Log.ToString());
        ClientMessageManager.Instance.TryAddListener<NameMessage>(m => heard.Add(((NameMessage)m).Name));
        Send(new ExitedStateMessage { ExitedState = "Lobby" });
        Until(() => heard.Count == 2);
        // For the same message the all-connections listener runs before the one for a single
        // connection.
        Assert.Equal(new[] { "all", "one" }, heard);

        ServerNetworkManager.Instance.StopServer();
        // Stopping the server drops the phone; the same server managers then serve DevMatch again
        // and the phone rejoins.
        Until(() => !ClientNetworkManager.Instance.IsConnected);
        Routine(ServerNetworkManager.Instance.CreateAndServeMatchCoroutine("DevMatch", (success, info, match) => { }));
        Until(() => ServerNetworkManager.Instance.IsServerStarted);
        Routine(ClientNetworkManager.Instance.FindAndJoinMatch("DevMatch", (success, info, match) => { }));
        // PhoneConnected waits for the rejoin, and the server then sends to the new connection
        // without the listeners being added again.
        server.SendNetworkMessage(PhoneConnected(), new NameMessage { Name = "back" });
        Send(new ExitedStateMessage { ExitedState = "Lobby" });
        // Five entries: "back" on the phone, then "all" and "one" on the server, so the listener
        // keyed by connection id still hears the rejoined phone.
        Until(() => heard.Count == 5);
        // The phone and server entries may interleave, so "back" is sorted first; the sort is
        // stable and keeps "all" before "one".
        Assert.Equal(new[] { "back", "all", "one" }, heard.Skip(2).OrderBy(h => h != "back"));
    }

    [Fact]
    public void DevLoadoutIsSentAndShownOnFirstConnect()
    {
        // A phone built straight on Client/Game without Select, with its own NetworkManager that
        // the server managers below also use.
        var dev = new GameObject("Dev");
        dev.AddComponent<NetworkManager>();
        dev.AddComponent<ClientNetworkManager>();
        dev.AddComponent<ClientMessageManager>();
        SceneManager.LoadScene("Client/Game");
        EngineHost.Frame();
        var setup = new GameObject("DevLoadout").AddComponent<ClientLoadoutSceneSetupController>();
        // Fills the private fields of the setup controller with a loadout whose counts are 1, 2, 3
        // and 4 and with the scene's loadout controller.
        EngineHost.SetField(setup, "_loadout", new Loadout { OfficeResupplyCount = 1, InterspionageCount = 2, DiplomaticMissionCount = 3, RebudgetCount = 4 });
        EngineHost.SetField(setup, "_loadoutController", One<ClientLoadoutController>());
        ServeGamePlayers();
        Routine(ClientNetworkManager.Instance.FindAndJoinMatch("DevMatch", (success, info, match) => { }));
        // On the first connect the server's single game player receives the loadout; RebudgetCount
        // 4 marks its arrival.
        Until(() => ServerGamePlayerManager.Instance.Players.SingleOrDefault()?.Loadout.RebudgetCount == 4);
        Do("click Favours");
        // Clicking Favours shows all four counts on the phone.
        Assert.Superset(new HashSet<string> { "OfficeResupplyCount: 1", "InterspionageCount: 2", "DiplomaticMissionCount: 3", "RebudgetCount: 4" },
            Program.Show().ToHashSet());
    }

    [Fact]
    public void LayerIndicesNotBitMasksDecidePickupAndFallingOver()
    {
        var player = Player();
        // A layer-9 wall just above the item, overlapping the pickup area, so pickup has to find
        // the layer-8 item past it.
        var wall = Block("Wall", 9, 0, 1.5f, 1.2f);
        Item("Form", player);
        Press(KeyCode.Space);
        Assert.True(player.IsCarryingItem);
        // The pickup must log no error.
        Assert.DoesNotContain("[Error]", Log.ToString());
        Run("Horizontal", 1);
        // At full speed, a side hit on layer 1 leaves the player Moving, while the layer-9 wall
        // fells it.
        Touch(player, Block("Glass", 1), new Vector3(-1, 0, 0));
        Assert.Equal(PlayerController.State.Moving, player.CurrentState);
        Touch(player, wall, new Vector3(-1, 0, 0));
        Assert.Equal(PlayerController.State.FallingOver, player.CurrentState);
    }
}
