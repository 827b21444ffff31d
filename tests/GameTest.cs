using System;
using System.Collections;
using System.IO;
using System.Linq;
using Network.Scripts.Client;
using Network.Scripts.Server;
using UnityEngine;
using Xunit;
using NetworkManager = Network.Scripts.NetworkManager;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One static engine world: each test starts from a reset host with its own matchmaker folder and
/// the example's scenes, and captures what the scripts log.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter Log = new StringWriter();
    private readonly TextWriter _console = Console.Out;

    protected GameTest()
    {
        EngineHost.Reset();
        Environment.SetEnvironmentVariable("MATCHMAKER_DIR", Directory.CreateTempSubdirectory("matches").FullName);
        Scenes.Register();
        Console.SetOut(Log);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        Console.SetOut(_console);
    }

    /// <summary>
    /// Steps 0.02 s frames until the condition holds, as fast as the network allows.
    /// </summary>
    protected static void Until(Func<bool> condition, float realSeconds = 20f)
    {
        Assert.True(EngineHost.RunUntil(condition, realSeconds), "condition not reached");
    }

    protected static void Do(string command)
    {
        Program.Execute(command);
    }

    protected static T One<T>() where T : Object
    {
        return Object.FindObjectsOfType<T>(true).Single();
    }

    /// <summary>
    /// Loads one side's scenes from Select, as a user clicking its button does.
    /// </summary>
    protected static void Start(string side)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Select");
        EngineHost.Frame();
        Do("click " + side);
        EngineHost.Frame();
    }

    /// <summary>
    /// The other side of a client test: server managers on the client's persistent object,
    /// serving DevMatch through the shared NetworkManager.
    /// </summary>
    protected static void ServeDevMatch()
    {
        var go = NetworkManager.Instance.gameObject;
        go.AddComponent<ServerNetworkManager>();
        go.AddComponent<ServerMessageManager>();
        go.AddComponent<ServerPlayerManager>();
        Routine(ServerNetworkManager.Instance.CreateAndServeMatchCoroutine("DevMatch", (success, info, match) => { }));
        Until(() => ServerNetworkManager.Instance.IsServerStarted);
    }

    /// <summary>
    /// The other side of a server test: a phone made of the client managers alone, joining
    /// DevMatch through the shared NetworkManager.
    /// </summary>
    protected static void JoinDevMatch()
    {
        var go = NetworkManager.Instance.gameObject;
        go.AddComponent<ClientNetworkManager>();
        go.AddComponent<ClientMessageManager>();
        var joined = false;
        Routine(ClientNetworkManager.Instance.FindAndJoinMatch("DevMatch", (success, info, match) => joined = success));
        Until(() => joined);
    }

    protected static void Routine(IEnumerator routine)
    {
        NetworkManager.Instance.StartCoroutine(routine);
    }
}
