/*
 * Network manager for the hosting side. The constructor starts a background thread running
 * `networkThreadLoop`. Each `update` moves local actions along, saves the world ten times a
 * second, and stores the player list, both under `mutex`. It then writes the local player's data.
 * Under a lock on `clients`, it applies each client's last packet: its player data and any input
 * actions not yet processed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Debug = UnityEngine.Debug;

public unsafe partial class Server : NetworkManager
{
    private class ClientData : ICloneable
    {
        public IPEndPoint endPoint;
        public long lastMessageReceivedMs = -1;
        public ClientToServerPacket lastReceivedPacket;
        /// <summary>
        /// Count of this client's actions already added to the manager, compared with the packet's
        /// `actionsSentCount` to find new ones.
        /// </summary>
        public int processedInputActionCount;

        public ClientData Clone()
        {
            return new ClientData
            {
                endPoint = endPoint,
                lastMessageReceivedMs = lastMessageReceivedMs,
                lastReceivedPacket = lastReceivedPacket,
                processedInputActionCount = processedInputActionCount
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    private byte[] lastDump;
    private PlayerDataList lastPlayerDataList;
    private long lastDumpTimeMs = -10000;
    private object mutex = new();
    private Dictionary<NetUid, ClientData> clients = new();


    public Server()
    {
        Debug.Log("Server is running...");
        networkThread = new Thread(() => { networkThreadLoop(); });
        networkThread.Start();
    }

    private struct LocalClientData
    {
        public IPEndPoint endPoint;
        public int processedInputActionCount;
    }


    public override void update(World world, InputActionManager inputActionManager)
    {
        inputActionManager.moveMyActions();

        // check whether it's time to dump a new world version
        var timeMs = getTimeMs();
        const int dumpsPerSecond = 10;
        // Ten dumps per second means a new save once at least 100 ms have passed since the last
        // one.
        if (timeMs - lastDumpTimeMs >= 1000 / dumpsPerSecond)
        {
            lastDumpTimeMs = timeMs;
            lock (mutex)
            {
                lastDump = world.save();
            }
        }

        lock (mutex)
        {
            lastPlayerDataList = world.data.players;
        }

        var myPlayerData = new PlayerData(SystemHolder.instance.playerId, SystemHolder.instance.playerObject);
        updatePlayerData(world, myPlayerData);


        lock (clients)
        {
            foreach (var client in clients)
            {
                var packet = client.Value.lastReceivedPacket;
                updatePlayerData(world, packet.playerData);
                var actionsReceivedCount = 0;
                // A packet has up to 15 action slots filled from the front; the first slot with a
                // default type ends the count, so 3 filled slots give 3.
                for (var i = 0; i < 15; i++)
                {
                    if (packet[i].type == default) break;
                    actionsReceivedCount = i + 1;
                }

                // The slots hold the last actions sent, so action i sits at slot i − (sent −
                // held). For example, 10 sent with 3 held puts actions 7, 8 and 9 in slots 0, 1
                // and 2. A client that has processed 8 then adds only actions 8 and 9.
                var newActionsCount = packet.actionsSentCount - actionsReceivedCount;
                for (var i = client.Value.processedInputActionCount; i < packet.actionsSentCount; i++)
                {
                    var index = i - newActionsCount;
                    Debug.Log("Add input action " + packet[index].type);
                    inputActionManager.inputActions.Add(packet[index]);
                    client.Value.processedInputActionCount++;
                }
            }
        }
    }
}
