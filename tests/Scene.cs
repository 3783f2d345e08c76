using System;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

// The host's scene, started in this process with a fresh profile; the level is a world made with the game's own
// code, saved as the profile's save.bin and loaded with U, as a player would.
public static unsafe class Scene
{
    public static World world => SystemHolder.instance.world;
    public static FirstPersonController player => SystemHolder.instance.playerObject;

    // level null: no save is loaded, and the world holds what the scenery placed in the scene
    public static void start(Action<World> level, Vector3 playerPosition = default, Vector3 cameraRotation = default, Action scenery = null)
    {
        // Destroys every root object so nothing from an earlier scene stays.
        foreach (var transform in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (transform.parent == null)
                UnityEngine.Object.DestroyImmediate(transform.gameObject);
        SystemHolder.instance = null;
        var home = Directory.CreateTempSubdirectory("pipegame-").FullName;
        Directory.CreateDirectory(Path.Join(home, "Documents"));
        // HOME is set for this whole process; the host reads its profile from under it.
        Environment.SetEnvironmentVariable("HOME", home);
        // Scenery runs before the scene is built, so objects it makes are there when the host
        // builds.
        scenery?.Invoke();
        Host.buildScene();
        // WriteAllBytes needs Documents/PipeGame to exist; only Documents is made here, so the
        // host must create it.
        Host.frame("");
        if (level == null)
            return;

        var saved = new World();
        level(saved);
        // Slot 0 holds this scene's own player id, so loading keeps the local player and sets
        // where it stands and looks.
        var me = new PlayerData(SystemHolder.instance.playerId, player);
        me.position = playerPosition;
        me.rotation = cameraRotation;
        saved.data.players.set(0, me);
        File.WriteAllBytes(Path.Join(home, "Documents", "PipeGame", "save.bin"), saved.save());
        // U loads the save, then two frames let the views appear before a test looks.
        Host.frame("U");
        frames(2);
    }

    public static void frames(int count, string keys = "")
    {
        for (int i = 0; i < count; i++)
            Host.frame(keys);
    }

    // a HUD label's text while it is shown
    public static string label(string name)
    {
        var label = UnityEngine.Object.FindObjectOfType<UIDocument>().rootVisualElement.Q<Label>(name);
        return label == null || label.style.display.value == DisplayStyle.None ? null : label.text;
    }

    public static int count(InventoryItemPrototypeId id) => world.data.inventory.getCount(id);
}
