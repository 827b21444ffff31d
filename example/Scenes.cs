// The game's scenes: each builder makes just the objects and serialized fields its scripts read.
// Scene paths: Select; server: Server, CreateMatch, Server/Lobby, Server/Game, Server/GameOver;
// client: Client, Join, Client/Lobby, Client/Game, Client/GameOver (Ready has no scene).
// Clickable names:
//   Select: Client, Server.
//   Client, sign-in panel (shown by SUGAR over any scene): Name (type NAME TEXT), SignIn.
//   Client/Lobby: Accounting, Marketing (join that team group); GiveAmount (type), Give, Take,
//     OfficeResupply, Interspionage, DiplomaticMission, Rebudget (buy a favour), Close.
//   Client/Game: Movement (drag X Y, release), Jump, Interact (drag 0 0 holds, release lets go),
//     Favours (opens the call-in panel), OfficeResupply, Interspionage, DiplomaticMission,
//     Rebudget (call a favour in), Cancel.
//   Client/GameOver: Done.
using System.Linq;
using Assets.Network.Scripts.Server.SceneControllers;
using Assets.Scripts.Network.Client;
using Network.Client;
using Network.Client.Input;
using Network.Client.SceneControllers;
using Network.Scripts;
using Network.Scripts.Client;
using Network.Scripts.Client.SceneSetupControllers;
using Network.Scripts.Server;
using Network.Scripts.Server.SceneControllers;
using Network.Scripts.Server.SceneSetupControllers;
using Network.Server;
using Player;
using Player.Input;
using SUGAR;
using SUGAR.UI;
using UnityEngine;
using UnityEngine.UI;
using NetworkManager = Network.Scripts.NetworkManager;
using SubmitType = FormSubmitBox.SubmitType;

/// <summary>
/// Builds every scene from code. Each builder creates GameObjects and sets the scripts' serialized
/// private fields by name through Add. Every field-name string must therefore match the field in
/// its script, because nothing here checks those names at compile time.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The team groups of the SUGAR stand-in's seed data.
    /// </summary>
    private static readonly string[] GroupNames = { "Accounting", "Marketing" };

    /// <summary>
    /// The four favours a player can buy and call in, in the order their buttons and boxes are
    /// created. Game puts Department in front of them to build the plain filing box, which is not a
    /// favour.
    /// </summary>
    private static readonly SubmitType[] FavourTypes =
        { SubmitType.OfficeResupply, SubmitType.Interspionage, SubmitType.DiplomaticMission, SubmitType.Rebudget };

    /// <summary>
    /// Maps each scene path to its builder delegate. The paths must equal those given to the state
    /// switchers and to the select controller below, for example "Server/Lobby" in Server() and
    /// "Client/Game" in Client().
    /// </summary>
    public static void Register()
    {
        // Select needs only its two buttons and the scene path each one leads to.
        EngineHost.RegisterScene("Select", () => Add<ClientServerSelectSceneController>(Go("Select"),
            "_clientButton", Btn("Client"), "_serverButton", Btn("Server"),
            "_clientLoadSceneName", "Client", "_serverLoadSceneName", "Server"));

        EngineHost.RegisterScene("Server", Server);
        EngineHost.RegisterScene("CreateMatch", () => Go("CreateMatch").AddComponent<CreateAndServeMatchSceneSetupController>());
        EngineHost.RegisterScene("Server/Lobby", () => Add<ServerLobbySceneController>(Go("Lobby"), "_matchName", Txt("MatchName")));
        EngineHost.RegisterScene("Server/Game", Game);
        EngineHost.RegisterScene("Server/GameOver", () => Go("GameOver").AddComponent<ServerGameOverSceneController>());

        EngineHost.RegisterScene("Client", Client);
        EngineHost.RegisterScene("Join", () => Go("Join").AddComponent<FindAndJoinMatchSceneSetupController>());
        EngineHost.RegisterScene("Client/Lobby", Lobby);
        EngineHost.RegisterScene("Client/Game", ClientGame);
        EngineHost.RegisterScene("Client/GameOver", GameOver);
    }

    /// <summary>
    /// One ServerManagers object carries the network stack, both player managers and the state
    /// machine. ServerStartState names CreateMatch as the first state, which ServerStateSwitcher
    /// maps to the CreateMatch scene.
    /// </summary>
    private static void Server()
    {
        var server = Go("ServerManagers");
        server.AddComponent<NetworkManager>();
        server.AddComponent<ServerNetworkManager>();
        server.AddComponent<ServerMessageManager>();
        server.AddComponent<ServerPlayerManager>();
        // Team A spawns at x -5 and team B at x 5, one unit up, on either side of the origin of
        // the 30 by 30 floor that Game builds.
        Add<ServerGamePlayerManager>(server, "_playerPrefab", PlayerPrefab(),
            "_teamASpawnPosition", new Vector3(-5, 1, 0), "_teamBSpawnPosition", new Vector3(5, 1, 0));
        Add<ServerStateSwitcher>(server, "_createMatchScene", "CreateMatch", "_lobbyScene", "Server/Lobby",
            "_gameScene", "Server/Game", "_gameOverScene", "Server/GameOver");
        server.AddComponent<ServerStateController>();
        Add<ServerStartState>(server, "_startState", ServerStates.CreateMatch);
    }

    /// <summary>
    /// The player is built as a scene object, then marked through EngineHost and returned, so
    /// ServerGamePlayerManager can Instantiate one copy per player. PickupArea and Hands both sit
    /// one unit forward, at z 1, since the player stands at the origin.
    /// </summary>
    private static GameObject PlayerPrefab()
    {
        var player = Go("Player");
        player.AddComponent<NetworkPlayerInputController>();
        player.AddComponent<MeshRenderer>();
        player.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        // The pickup area is a trigger in front of the player, at its hands.
        var pickupArea = At(Go("PickupArea", player), 0, 0, 1);
        pickupArea.AddComponent<BoxCollider>().isTrigger = true;
        // Team A's material is reddish (1, 0.3, 0.3) and team B's is bluish (0.3, 0.3, 1). The
        // power Slider, Hands, PickupArea and the name Text are all children of the player, so
        // they travel with every instance.
        Add<PlayerController>(player, "_powerSlider", Go("Power", player).AddComponent<Slider>(),
            "_hands", At(Go("Hands", player), 0, 0, 1).transform, "_pickupArea", pickupArea.AddComponent<DetectionArea>(),
            "_teamAMaterial", Mat(1, 0.3f, 0.3f), "_teamBMaterial", Mat(0.3f, 0.3f, 1), "_nameText", Txt("PlayerName", player));
        return Asset(player);
    }

    /// <summary>
    /// Builds the server's play field: a form template marked as an asset for the spawners, the
    /// floor, FormManager with a form spawner and a resupply area per team, a row of five submit
    /// boxes per team, then the stamp and the ink pot.
    /// </summary>
    private static void Game()
    {
        var form = Item("Form", 0, 0, 0);
        Add<Form>(form, "_unstamped", new Material(), "_stamped", Mat(0.3f, 0.3f, 0.3f), "_form", form.GetComponent<MeshRenderer>());
        Asset(form);

        // The floor's top face lies at y 0. Its centre is at -0.5 and the box is 1 unit tall, so
        // half of that height reaches up to 0.
        At(Go("Floor"), 0, -0.5f, 0).AddComponent<BoxCollider>().size = new Vector3(30, 1, 30);
        var game = Go("Game");
        // The round length is set to 1 minute. Both teams' spawners and resupply areas receive the
        // same form template.
        Add<FormManager>(game, "_teamASpawner", Spawner("FormsA", -6, form), "_teamBSpawner", Spawner("FormsB", 6, form),
            "_gameLengthMinutes", 1f, "_teamABudgetText", Txt("BudgetA"), "_teamBBudgetText", Txt("BudgetB"), "_countdown", Txt("Countdown"),
            "_teamAResupplySpawner", Resupply("ResupplyA", -6, form), "_teamBResupplySpawner", Resupply("ResupplyB", 6, form));

        foreach (var team in new[] { Team.A, Team.B })
        {
            // x is pre-incremented by 1.5 for each box. Team A's five boxes therefore land at x
            // -8.5, -7, -5.5, -4 and -2.5, and team B's at 3.5, 5, 6.5, 8 and 9.5, all at z 6.
            // Department comes first in each row.
            var x = team == Team.A ? -10f : 2f;
            foreach (var type in FavourTypes.Prepend(SubmitType.Department))
            {
                // Interpolation gives names such as DepartmentA or RebudgetB, and each active
                // graphic is named with "Active" added.
                var box = At(Go($"{type}{team}"), x += 1.5f, 0, 6);
                box.AddComponent<BoxCollider>();
                Add<FormSubmitBox>(box, "_activeGraphic", Go($"{type}{team}Active", box).AddComponent<SpriteRenderer>(),
                    "_team", team, "_submitType", type);
            }
        }

        var stamp = Item("Stamp", 0, 1, 0);
        Add<Stamp>(stamp, "_stampBase", stamp.GetComponent<MeshRenderer>(), "_inked", Mat(0.1f, 0.1f, 0.6f), "_deInked", new Material());
        // The stamp's face: a trigger wider than the stamp, so that it reaches a form before the stamp knocks it.
        var face = Go("StampFace", stamp).AddComponent<BoxCollider>();
        face.isTrigger = true;
        face.size = new Vector3(1.6f, 1, 1.6f);
        At(Go("InkPot"), 0, 1, 2).AddComponent<BoxCollider>().tag = "InkPot";
    }

    /// <summary>
    /// A pickupable: Pickupable (with its Rigidbody), a BoxCollider and a MeshRenderer, on layer 8.
    /// </summary>
    private static GameObject Item(string name, float x, float y, float z)
    {
        var item = At(Go(name), x, y, z);
        item.layer = 8;
        item.AddComponent<Pickupable>();
        item.AddComponent<BoxCollider>();
        item.AddComponent<MeshRenderer>();
        return item;
    }

    /// <summary>
    /// Form spawners stand at (x, 1, -4): x is -6 for team A and 6 for team B. Each spawns the
    /// template's Form component.
    /// </summary>
    private static FormSpawner Spawner(string name, float x, GameObject form)
    {
        return Add<FormSpawner>(At(Go(name), x, 1, -4), "_spawn", form.GetComponent<Form>());
    }

    /// <summary>
    /// Centred at (x, 1, 0) with a 4 by 4 footprint. For team A, x -6 gives an area from x -8 to -4
    /// and from z -2 to 2.
    /// </summary>
    private static AreaSpawner Resupply(string name, float x, GameObject form)
    {
        var area = At(Go(name), x, 1, 0);
        // A trigger: it only gives the spawner its bounds, and nothing stops on it.
        var bounds = area.AddComponent<BoxCollider>();
        bounds.isTrigger = true;
        bounds.size = new Vector3(4, 1, 4);
        return Add<AreaSpawner>(area, "_spawnItems", new[] { form });
    }

    /// <summary>
    /// The client managers mirror the server's. _readyScene is blank, so entering Ready keeps the
    /// current scene, as ClientStateSwitcher.EnterState shows. The Account panel is a child of
    /// ClientManagers, which the singletons' Awake marks DontDestroyOnLoad, so the panel goes along
    /// into later scenes.
    /// </summary>
    private static void Client()
    {
        var client = Go("ClientManagers");
        client.AddComponent<NetworkManager>();
        client.AddComponent<ClientNetworkManager>();
        client.AddComponent<ClientMessageManager>();
        Add<ClientStateSwitcher>(client, "_joinScene", "Join", "_lobbyScene", "Client/Lobby", "_readyScene", "",
            "_gameScene", "Client/Game", "_gameOverScene", "Client/GameOver");
        client.AddComponent<ClientStateController>();
        client.AddComponent<PlayerStatsManager>();
        Add<ClientStartState>(client, "_startState", ClientStates.Join);

        var account = Go("Account", client);
        Txt("SignInTitle", account, "Sign in to SUGAR");
        Add<AccountInterface>(account, "_name", Go("Name", account).AddComponent<InputField>(), "_loginButton", Btn("SignIn", account));
        account.SetActive(false);
    }

    /// <summary>
    /// SUGARLogin and the group selector are components on Lobby. The loadout selector sits on
    /// Loadout with LoadoutPanel as its UI root, and Favours adds the four buy buttons to that same
    /// panel.
    /// </summary>
    private static void Lobby()
    {
        var lobby = Go("Lobby");
        var loadout = Go("Loadout", lobby);
        var panel = Go("LoadoutPanel", loadout);
        Add<ClientLobbyController>(lobby, "_sugarLogin", lobby.AddComponent<SUGARLogin>(), "_sugarGroupSelector", GroupSelector(lobby),
            "_sugarLoadoutSelector", Add<SUGARLoadoutSelector>(loadout, "_groupConfigs", GroupConfigs(), "_uiRoot", panel,
                "_closeButton", Btn("Close", panel), "_userName", Txt("UserName", panel), "_groupName", Txt("GroupName", panel),
                "_groupDescription", Txt("GroupDescription", panel), "_groupIcon", Go("GroupIcon", panel).AddComponent<Image>(),
                "_userFavoursAmount", Txt("UserFavours", panel), "_userFavoursGiveAmount", Go("GiveAmount", panel).AddComponent<InputField>(),
                "_userFavoursGiveButton", Btn("Give", panel), "_groupFavoursAmount", Txt("GroupFavours", panel),
                "_groupFavoursTakeAmountText", Txt("TakeAmount", panel), "_groupFavoursTakeButton", Btn("Take", panel)));
        Favours(panel);
    }

    /// <summary>
    /// Movement gets the joystick messenger; Jump and Interact each get a button messenger on a
    /// Button. In every case the _inputName equals the object's name.
    /// </summary>
    private static void ClientGame()
    {
        // The messenger brings its Joystick and RectTransform, as in Unity.
        Add<ClientJoystickInputMessenger>(Go("Movement"), "_inputName", "Movement");
        foreach (var input in new[] { "Jump", "Interact" })
        {
            Add<ClientButtonInputMessenger>(Btn(input).gameObject, "_inputName", input);
        }

        var loadout = Go("Loadout");
        var panel = Go("FavoursPanel", loadout);
        Favours(panel);
        // _loadoutItemsVisibility is the panel that Favours has just filled with FormFavour
        // buttons. Favours sits on Loadout outside the panel, and Cancel sits inside it.
        Add<ClientLoadoutController>(loadout, "_loadoutItemsVisibility", panel, "_showButton", Btn("Favours", loadout),
            "_cancelButton", Btn("Cancel", panel));
    }

    /// <summary>
    /// Victory and Defeat are passed as the GameObjects of their Text labels, not as the labels
    /// themselves. The bonus label starts at "0" and the three stats labels start empty.
    /// </summary>
    private static void GameOver()
    {
        var screen = Go("GameOver");
        Add<ClientGameOverController>(screen, "_groupConfigs", GroupConfigs(), "_groupName", Txt("GroupName", screen),
            "_groupDescription", Txt("GroupDescription", screen), "_groupIcon", Go("GroupIcon", screen).AddComponent<Image>(),
            "_done", Btn("Done", screen), "_sugarLogin", screen.AddComponent<SUGARLogin>(), "_sugarGroupSelector", GroupSelector(screen),
            "_victory", Txt("Victory", screen, "Victory!").gameObject, "_defeat", Txt("Defeat", screen, "Defeat.").gameObject,
            "_bonusText", Txt("Bonus", screen, "0"), "_formsFiledText", Txt("FormsFiled", screen),
            "_favoursCalledInText", Txt("FavoursCalledIn", screen), "_favoursWastedText", Txt("FavoursWasted", screen));
    }

    /// <summary>
    /// A group selector whose join panel holds one Group per team group: a name Text and a join
    /// Button named after the group.
    /// </summary>
    private static SUGARGroupSelector GroupSelector(GameObject parent)
    {
        var selector = Go("Groups", parent);
        var panel = Go("JoinPanel", selector);
        foreach (var name in GroupNames)
        {
            var group = Go(name + "Group", panel);
            Add<Group>(group, "_groupName", Txt(name + "Name", group, name), "_joinButton", Btn(name, group));
        }
        // _uiRoot is JoinPanel, the parent of every Group entry built above.
        return Add<SUGARGroupSelector>(selector, "_uiRoot", panel);
    }

    /// <summary>
    /// Each call makes a new ScriptableObject, so Lobby and GameOver get separate instances with
    /// equal content. Configs match GroupNames by index: Accounting at 0 gets red (0.8, 0.2, 0.2)
    /// and Marketing gets blue (0.2, 0.2, 0.8). Each has a default Sprite as its icon.
    /// </summary>
    private static GroupConfigs GroupConfigs()
    {
        var configs = ScriptableObject.CreateInstance<GroupConfigs>();
        configs.configs = GroupNames.Select((name, i) => new GroupConfigs.GroupConfig
            { name = name, color = i == 0 ? new Color(0.8f, 0.2f, 0.2f) : new Color(0.2f, 0.2f, 0.8f), icon = new Sprite() }).ToArray();
        return configs;
    }

    /// <summary>
    /// One FormFavour per favour type: a Button named after the type, with its amount Text.
    /// </summary>
    private static void Favours(GameObject parent)
    {
        foreach (var type in FavourTypes)
        {
            var favour = Btn(type.ToString(), parent);
            // The count label is named after the type, such as RebudgetCount, starts at "0" and is
            // a child of the button's object.
            Add<FormFavour>(favour.gameObject, "_button", favour, "_amount", Txt(type + "Count", favour.gameObject, "0"), "_favourType", type);
        }
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the new child's local transform, so it sits at
    /// its parent's origin until At moves it.
    /// </summary>
    private static GameObject Go(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
        }
        return go;
    }

    /// <summary>
    /// Sets the world position, not the local one. A child placed here is measured from the scene
    /// origin, not from its parent.
    /// </summary>
    private static GameObject At(GameObject go, float x, float y, float z)
    {
        go.transform.position = new Vector3(x, y, z);
        return go;
    }

    private static GameObject Asset(GameObject go)
    {
        EngineHost.MarkAsset(go);
        return go;
    }

    /// <summary>
    /// Adds a component and sets its serialized fields from name and value pairs.
    /// </summary>
    private static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        var component = go.AddComponent<T>();
        // fields alternates name and value, so pairs start at even indexes. An odd count makes
        // fields[i + 1] run out of range on the last name, and a non-string name fails the cast.
        for (var i = 0; i < fields.Length; i += 2)
        {
            EngineHost.SetField(component, (string)fields[i], fields[i + 1]);
        }
        return component;
    }

    /// <summary>
    /// With no arguments it makes an empty label at the scene root.
    /// </summary>
    private static Text Txt(string name, GameObject parent = null, string text = "")
    {
        var label = Go(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    private static Button Btn(string name, GameObject parent = null)
    {
        return Go(name, parent).AddComponent<Button>();
    }

    /// <summary>
    /// Only the colour is set on a default Material. r, g and b are in the 0 to 1 range that Color
    /// uses.
    /// </summary>
    private static Material Mat(float r, float g, float b)
    {
        return new Material { color = new Color(r, g, b) };
    }
}
