/*
 * Boots the game as a scene singleton and runs its fixed-step loop. Awake installs a log hook that
 * ends the process on any error, runs startup checks, then picks a mode from the arguments after
 * "--": test and inspection modes run and exit, while game mode loads settings and builds the
 * World, input manager, network manager and SystemSync. FixedUpdate then drives every tick in a
 * fixed order: read input, handle debug keys, update the network, apply input actions, simulate
 * the world, and sync it to the scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Topten.JsonKit;
using JetBrains.Annotations;

public class SystemHolder : MonoBehaviour
{
    /// <summary>
    /// Set once in Awake, which asserts it was still null, so a second SystemHolder fails that
    /// assert.
    /// </summary>
    public static SystemHolder instance = null;
    public Material[] pipeColors;
    public int colorIndex;
    public World world;
    public SystemSync syncer;
    NetworkManager networkManager = null;

    [NonSerialized] public InputActionManager inputActionManager;

    [HideInInspector]
    public GameObject freeListObject = null;
    [HideInInspector]
    public GameObject liveListObject = null;
    [HideInInspector]
    public FirstPersonController playerObject = null;
    public NetUid playerId;
    string serverAddress;

    static object mutex = new object();

    /// <summary>
    /// The editor uses a separate folder name, so editor runs and built players keep separate
    /// settings and save files.
    /// </summary>
    static string profileFolder => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.isEditor ? "PipeGameInEditor" : "PipeGame");
    static string saveFilePath  => Path.Join(profileFolder, "save.bin");
    static string settingsFilePath => Path.Join(profileFolder, "settings.json");

    void loadDefaultSettings()
    {
        // A fresh random id that loadSettings replaces if the settings file holds one, so a new id
        // is only kept when no readable stored id exists.
        playerId = new NetUid(Guid.NewGuid());
    }

    void loadSettings()
    {
        Dictionary<string, object> settings = new Dictionary<string, object>();

        // A missing file or bad JSON is swallowed and leaves the empty dictionary, so the defaults
        // stay in place.
        try
        {
            settings = Json.Parse<Dictionary<string, object>>(File.ReadAllText(settingsFilePath));
        }
        catch {}

        // A missing key, a non-string value or an unparsable id throws and is ignored, keeping the
        // id from loadDefaultSettings.
        try
        {
            playerId = new NetUid((string)settings["playerId"]);
        }
        catch {}

        // Null when the key is absent or not a string; null makes the client keys fall back to
        // built-in hosts.
        serverAddress = settings.GetValueOrDefault("serverAddress") as string;
    }

    void saveSettings()
    {
        Dictionary<string, object> settings = new Dictionary<string, object>();

        settings["playerId"] = playerId.ToString();
        // The address is written only when one is set, so saving never adds a null entry.
        if (serverAddress != null)
            settings["serverAddress"] = serverAddress;

        Directory.CreateDirectory(profileFolder);
        File.WriteAllText(settingsFilePath, Json.Format(settings));
    }

    /// <summary>
    /// Can run on any thread; only exceptions, errors and asserts pass the filter, and the lock
    /// lets one failing thread log and flush before the process is killed with exit code 1.
    /// </summary>
    static void logMessageReceivedThreadedCallback(string logEntry, string stackTrace, LogType logType)
    {
        if (logType != LogType.Exception && logType != LogType.Error && logType != LogType.Assert)
            return;

        lock (mutex)
        {
            Debug.Log("FATAL ERRROR");
            Debug.Log(logEntry + "\n" + stackTrace);
            Console.Out.Flush();
            Console.Error.Flush();

            NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 1);
        }
    }

    void Awake()
    {
        SUtil.DebugAssert(instance == null, "");
        instance = this;

        // Hooked before doAsserts and SystemInit.init, so failures inside them also terminate the
        // process.
        Application.logMessageReceivedThreaded += logMessageReceivedThreadedCallback;

        Debug.Log("SYSTEM HOLDER AWAKE");

        doAsserts();
        SystemInit.init();


        // Used when no "--" appears among the arguments.
        string mode = "run_game";
        string[] args = { };

        string[] allargs = Environment.GetCommandLineArgs();

        // For "game.exe -- run_tests a b", "--" is at i = 1, so mode is "run_tests" and args keeps
        // the last 5 - 1 - 2 = 2 entries, ["a", "b"].
        for (int i = 0; i < allargs.Length; i++)
        {
            if (allargs[i] == "--")
            {
                mode = allargs[i + 1];
                args = allargs.TakeLast(allargs.Length - i - 2).ToArray();
                break;
            }
        }

        if (mode == "run_game")
        {
            // Only game mode returns and leaves Unity running; the other modes finish and
            // terminate with exit code 0.
            initGame();
            return;
        }
        else if (mode == "run_tests")
        {
            Tests.testsMain(args);
        }
        else if (mode == "inspect_padding")
        {
            InspectPaddingMain.inspectPaddingMain(args);
        }
        else
        {
            // Unity logs the uncaught exception, which the log hook turns into exit code 1.
            throw new Exception("bad args");
        }

        Debug.Log("EXIT SUCCESS");
        NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 0);
    }

    void initGame()
    {
        Application.targetFrameRate = 60;

        // Defaults first, then file values override them, then the merged result is written back
        // so a newly generated id persists.
        loadDefaultSettings();
        loadSettings();
        saveSettings();

        Debug.Log("player id: " + playerId);

        freeListObject = new GameObject();
        freeListObject.name = "FreeList";

        liveListObject = new GameObject();
        liveListObject.name = "LiveList";

        playerObject = FindObjectOfType<FirstPersonController>();
        // Game mode requires a FirstPersonController already in the scene.
        SUtil.ReleaseAssert(playerObject != null, "");

        world = new World();
        inputActionManager = new InputActionManager();

        networkManager = new SingleplayerNetworkManager();

        syncer = new SystemSync(world);
        // Scene props become world props here, once the world and syncer exist.
        syncer.movePropsFromSceneToSystem(world);

        // The network manager active at quit is disposed.
        Application.exitCancellationToken.Register(() =>
        {
            if (networkManager != null)
            {
                networkManager.Dispose();
            }
        });
    }

    void FixedUpdate()
    {
        // Runs at 60 ticks per second, as doAsserts checks; input must be polled before any
        // GetKeyDown test below.
        InputFixed.update();

        // used for debugging game state saving
        if (InputFixed.GetKeyDown(KeyCode.Y))
        {
            Debug.Log("Saving to save file");
            Directory.CreateDirectory(profileFolder);
            File.WriteAllBytes(saveFilePath, world.save());
        }

        // Loading is skipped when no save file exists.
        if (InputFixed.GetKeyDown(KeyCode.U) && File.Exists(saveFilePath))
        {
            Debug.Log("Loading save file");
            byte[] data = File.ReadAllBytes(saveFilePath);
            world.load(data);

            // players are sort of stateful monoBehaviours. the world had been loaded so our player index may be different.
            // just find our entity and teleport the player there
            for (int i = 0; i < 32; i++)
            {
                PlayerData player = world.data.players.get(i);
                if (player.id == playerId)
                {
                    playerObject.teleport(player.position, player.rotation);
                    break;
                }
            }
        }

        // Each switch disposes the current manager before replacing it, so only one is live at a
        // time.
        if (InputFixed.GetKeyDown(KeyCode.H))
        {
            networkManager.Dispose();
            networkManager = new Server();
        }

        if (InputFixed.GetKeyDown(KeyCode.J))
        {
            networkManager.Dispose();
            // An address from the settings file takes precedence over the built-in host.
            networkManager = new Client(serverAddress ?? "game-host.example");
        }

        if (InputFixed.GetKeyDown(KeyCode.K))
        {
            networkManager.Dispose();
            networkManager = new Client(serverAddress ?? "203.0.113.10");
        }

        if (InputFixed.GetKeyDown(KeyCode.L))
        {
            networkManager.Dispose();
            networkManager = new SingleplayerNetworkManager();
        }

        // The network update runs before inputs are applied, the world steps after, and syncing
        // runs last so the scene shows this tick's state.
        networkManager.update(world, inputActionManager);

        InputActionManager.apply(world, inputActionManager.inputActions);

        world.update();
        syncer.sync(world);
    }

    unsafe void doAsserts()
    {
        // The fixed timestep must give a rate within 0.001 of 60 per second.
        SUtil.ReleaseAssert(Math.Abs(60f - 1f / Time.fixedDeltaTime) < 0.001f, "");
        SUtil.ReleaseAssertEqual(sizeof(PlayerData), PlayerData.SizeOf);
        // ClientToServerPacket must be exactly 200 bytes.
        SUtil.ReleaseAssertEqual(sizeof(ClientToServerPacket), 200);
        SUtil.ReleaseAssert(true, "");
    }
}
