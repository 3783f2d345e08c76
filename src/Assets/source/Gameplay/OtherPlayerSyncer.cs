/*
 * Mirrors the other players in the world's player table onto avatar objects in the scene. Each
 * `sync` scans all 32 player slots and skips empty slots and the local player. The first time an
 * id is seen, it creates an avatar from the `OtherPlayer` resource prefab. It then copies position
 * and head rotation onto that avatar. Afterwards, any avatar whose id appears in no slot is
 * destroyed and dropped from the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class OtherPlayerBehaviour : MonoBehaviour
{
    public GameObject head;

    public void Awake()
    {
        // The head must be assigned, because `sync` writes each player's rotation onto it.
        SUtil.ReleaseAssert(head != null, "");
    }
}

public class OtherPlayerSyncer
{
    private World world;

    private struct LivePlayer
    {
        public NetUid playerId;
        public OtherPlayerBehaviour playerGameObject;
    }

    /// <summary>
    /// One entry per remote player id currently shown; ids stay unique because `sync` searches this
    /// list before adding.
    /// </summary>
    private List<LivePlayer> livePlayers;
    private OtherPlayerBehaviour otherPlayerPrefab;

    public OtherPlayerSyncer(World world)
    {
        this.world = world;
        livePlayers = new List<LivePlayer>();
        otherPlayerPrefab = Resources.Load<OtherPlayerBehaviour>("OtherPlayer");
        SUtil.ReleaseAssert(otherPlayerPrefab != null, "");
    }


    public void sync()
    {
        for (var playerIndex = 0; playerIndex < 32; playerIndex++)
        {
            var playerData = world.data.players.get(playerIndex);
            if (playerData.id.Equals(NetUid.Empty)) continue;
            if (playerData.id.Equals(SystemHolder.instance.playerId)) continue;

            // Linear search by id; -1 means there is no avatar yet, so one is created and its
            // index is the list's count before the add.
            var targetPlayerIndex = -1;
            for (var j = 0; j < livePlayers.Count; j++)
            {
                var one = livePlayers[j];
                if (one.playerId.Equals(playerData.id))
                {
                    targetPlayerIndex = j;
                    break;
                }
            }

            if (targetPlayerIndex == -1)
            {
                targetPlayerIndex = livePlayers.Count;
                livePlayers.Add(new LivePlayer
                {
                    playerId = playerData.id,
                    playerGameObject =
                        GameObject.Instantiate(otherPlayerPrefab, SystemHolder.instance.liveListObject.transform)
                });
            }

            var playerGameObject = livePlayers[targetPlayerIndex].playerGameObject;
            playerGameObject.transform.transform.position = playerData.position;
            var headRotation = playerGameObject.head.transform.rotation;
            // Only the head turns; the avatar root takes just the position.
            headRotation.eulerAngles = playerData.rotation;
            playerGameObject.head.transform.rotation = headRotation;
        }

        // a player who left, or whose slot another player took, leaves no avatar behind
        livePlayers.RemoveAll(one =>
        {
            for (var playerIndex = 0; playerIndex < 32; playerIndex++)
                if (world.data.players.get(playerIndex).id.Equals(one.playerId)) return false;
            GameObject.Destroy(one.playerGameObject.gameObject);
            return true;
        });
    }
}
