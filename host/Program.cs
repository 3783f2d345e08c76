// The host: plays Unity's part for PipeGame on the UnityEngine stand-in (stubs/UnityEngine).
// It builds the smallest scene initGame needs, then runs one frame for each line of standard input,
// paced at 60 frames a second; a line names the keys held for that frame (e.g. "Y", "Mouse0 Alpha2",
// "ScrollUp") and the mouse's movement in it (e.g. "MouseX=12 MouseY=-4"). The end of input quits, as Unity does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;

public static class Host
{
    /// <summary>
    /// Seconds per frame, 1/60 ≈ 0.0167: the fixed step, the delta each PlayerLoop.Frame gets, and
    /// Main's pacing interval.
    /// </summary>
    public const float frameTime = 1f / 60f;

    /// <summary>
    /// Under Unity's rules, components added to an inactive object get Awake and OnEnable only when
    /// it is activated, so every object is built inactive and switched on at the end, after fields
    /// such as characterCamera and the layer masks are set.
    /// </summary>
    public static void buildScene()
    {
        Time.fixedDeltaTime = frameTime;

        var floor = new GameObject("Floor");
        floor.SetActive(false);
        var floorCollider = floor.AddComponent<BoxCollider>();
        // A slab 1 unit thick centred at y = -0.5, so its top face lies at y = 0 and it spans x
        // and z from -200 to 200.
        floorCollider.center = new Vector3(0, -0.5f, 0);
        floorCollider.size = new Vector3(400, 1, 400);
        floor.AddComponent<PlacementTargetProvider>().AllowedPlacementTypes =
            PlacementTargetProvider.PlacementTypes.Pipes | PlacementTargetProvider.PlacementTypes.Buildings;

        var player = new GameObject("Player");
        player.SetActive(false);
        var camera = new GameObject("Camera");
        camera.transform.SetParent(player.transform, false);
        camera.transform.localPosition = new Vector3(0, 1.6f, 0);
        var controller = player.AddComponent<FirstPersonController>();
        controller.characterCamera = camera.transform;
        var finger = player.AddComponent<FingerInteraction>();
        // ~0 sets all 32 bits, so these masks take in every layer.
        finger.interactionLayerMask = ~0;
        finger.blockingLayerMask = ~0;
        player.AddComponent<DisintegratorTool>();
        var lights = player.AddComponent<LightPlacerInteraction>();
        lights.placableLayers = ~0;
        lights.blockingLayers = ~0;
        lights.layersToSearchForDestroy = ~0;
        player.AddComponent<PlatformInteraction>();
        foreach (var mode in player.GetComponents<InteractionMode>())
            mode.interactorTransform = camera.transform;

        var hud = new GameObject("HUD");
        hud.SetActive(false);
        var document = hud.AddComponent<UIDocument>();
        document.rootVisualElement.Add(new VisualElement { name = "bottom-right" });
        hud.AddComponent<ScreenUIHolder>();
        hud.AddComponent<PlayerHudController>();

        var system = new GameObject("SystemHolder");
        system.SetActive(false);
        system.AddComponent<SystemHolder>();

        floor.SetActive(true);
        player.SetActive(true);
        system.SetActive(true);
        hud.SetActive(true);
    }

    /// <summary>
    /// Parses one input line and runs one frame with it; tokens split on spaces, commas and tabs,
    /// and repeats add up, so "ScrollUp ScrollUp MouseX=3 MouseX=2" gives scroll 2 and mouse (5,
    /// 0).
    /// </summary>
    public static void frame(string line)
    {
        var keys = new List<KeyCode>();
        var scroll = 0f;
        var mouse = Vector2.zero;
        // An empty line holds no keys, so every key counts as released for that frame.
        foreach (var name in line.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (name == "ScrollUp") scroll += 1;
            else if (name == "ScrollDown") scroll -= 1;
            else if (name.StartsWith("MouseX=")) mouse.x += float.Parse(name[7..], CultureInfo.InvariantCulture);
            else if (name.StartsWith("MouseY=")) mouse.y += float.Parse(name[7..], CultureInfo.InvariantCulture);
            else keys.Add(Enum.Parse<KeyCode>(name, true));
        }
        // Input is set before the frame runs, so scripts see this line's keys and movement during
        // it.
        Input.SetHeld(keys);
        Input.mouseScrollDelta = new Vector2(0, scroll);
        Input.mouseMovement = mouse;
        PlayerLoop.Frame(frameTime);
    }

    public static void Main()
    {
        buildScene();
        var clock = Stopwatch.StartNew();
        long frames = 0;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            frame(line);
            frames++;
            // Milliseconds ahead of schedule: after 3 frames the schedule is 50 ms, so at 40 ms
            // elapsed it sleeps 10; when behind it does not sleep, and frames run back to back
            // until caught up.
            var ahead = frames * frameTime * 1000 - clock.Elapsed.TotalMilliseconds;
            if (ahead > 0)
                Thread.Sleep((int)ahead);
        }
        // End of input: Quit, then flush whatever the frames wrote to standard output.
        Application.Quit();
        Console.Out.Flush();
    }
}
