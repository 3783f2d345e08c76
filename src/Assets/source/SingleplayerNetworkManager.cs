/*
 * Network manager for solo play: each update moves the local input actions along and writes the
 * local player's data into the world, with no remote clients to serve.
 */
using UnityEngine;

public class SingleplayerNetworkManager : NetworkManager
{
    public SingleplayerNetworkManager()
    {
        Debug.Log("starting singleplayer network manager");
    }

    public override void update(World world, InputActionManager inputActionManager)
    {
        inputActionManager.moveMyActions();
        var myPlayerData = new PlayerData(SystemHolder.instance.playerId, SystemHolder.instance.playerObject);
        updatePlayerData(world, myPlayerData);
    }
}
