/*
 * Runs the client end of a UDP link to a Server. Each update sends the player's data and its
 * recent actions, while a background thread receives player lists and world dumps. The thread
 * writes what it receives under mutex, and update takes it out under the same lock, loads any dump
 * into the world and replaces the player list. Dumps arrive in numbered pieces and are handed over
 * only once every piece of one dump id is in. Dispose stops the loop, closes the socket so a
 * blocked Receive ends, and joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Debug = UnityEngine.Debug;

public unsafe class Client : NetworkManager
{
    private readonly IPEndPoint serverEndPoint;
    private readonly UdpClient socket = new(new IPEndPoint(IPAddress.Any, 0));
    private readonly Thread networkThread;
    private volatile bool running = true;
    private readonly object mutex = new();

    // our last (up to 15) actions; actionsSentCount counts all we ever sent
    private readonly List<InputAction> lastActions = new();
    private int actionsSentCount;

    private byte[] receivedDump;
    private PlayerDataList receivedPlayers;
    private bool playersReceived;

    public Client(string host)
    {
        Debug.Log("Connecting to " + host + "...");
        // Takes the first IPv4 address; First throws if the host has none.
        var address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
        serverEndPoint = new IPEndPoint(address, Server.port);
        networkThread = new Thread(() => { networkThreadLoop(); });
        networkThread.Start();
    }

    public override void update(World world, InputActionManager inputActionManager)
    {
        inputActionManager.moveMyActions();

        // our actions go to the server, which applies them; they come back with its world dumps
        foreach (var action in inputActionManager.inputActions)
        {
            lastActions.Add(action);
            actionsSentCount++;
        }

        inputActionManager.inputActions.Clear();
        // Keeps only the 15 newest actions, e.g. 17 held drops the first 2; every update resends
        // them together with the running total actionsSentCount.
        if (lastActions.Count > 15) lastActions.RemoveRange(0, lastActions.Count - 15);

        byte[] dump;
        lock (mutex)
        {
            dump = receivedDump;
            // Clearing the field makes each received dump load once.
            receivedDump = null;
            // The player list is replaced only when a new one has arrived since the last update.
            if (playersReceived) world.data.players = receivedPlayers;
            playersReceived = false;
        }

        if (dump != null)
        {
            world.load(dump);
        }

        var myPlayerData = new PlayerData(SystemHolder.instance.playerId, SystemHolder.instance.playerObject);
        updatePlayerData(world, myPlayerData);

        var packet = new ClientToServerPacket { playerData = myPlayerData, actionsSentCount = actionsSentCount };
        packet.setActions(lastActions);
        // The packet's raw bytes go out as one datagram of sizeof(ClientToServerPacket), the only
        // length Server.receive accepts.
        socket.Send(new ReadOnlySpan<byte>(&packet, sizeof(ClientToServerPacket)), serverEndPoint);
    }

    private void networkThreadLoop()
    {
        // The 100 ms timeout lets the loop recheck running; timeouts and connection resets just
        // retry.
        socket.Client.ReceiveTimeout = 100;
        // room for all pieces of a big world dump, which the server sends back to back
        socket.Client.ReceiveBufferSize = 4 * 1024 * 1024;
        var dumpId = -1;
        byte[][] pieces = null;
        var piecesReceived = 0;

        while (running)
        {
            byte[] data;
            var endPoint = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                data = socket.Receive(ref endPoint);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.ConnectionReset)
            {
                continue;
            }
            catch (Exception) when (!running)
            {
                // Once Dispose has cleared running, closing the socket makes Receive throw and the
                // loop ends here.
                break;
            }

            // Datagrams from any sender other than the server are ignored.
            if (data.Length == 0 || !endPoint.Equals(serverEndPoint))
            {
                continue;
            }

            // A player list must be exactly the tag byte plus one PlayerDataList; its bytes are
            // copied straight into the struct.
            if (data[0] == Server.playersMessage && data.Length == 1 + sizeof(PlayerDataList))
            {
                lock (mutex)
                {
                    fixed (byte* bytes = data) receivedPlayers = *(PlayerDataList*)(bytes + 1);
                    playersReceived = true;
                }
            }
            else if (data[0] == Server.dumpPieceMessage && data.Length >= Server.dumpPieceHeaderBytes)
            {
                // After the tag byte come the dump id at offset 1, the piece index at 5 and the
                // piece count at 9, as Server.sendDump writes them.
                var id = BitConverter.ToInt32(data, 1);
                var piece = BitConverter.ToInt32(data, 5);
                var pieceCount = BitConverter.ToInt32(data, 9);
                // Out-of-range indices are dropped; a piece count of 0 or less rejects every
                // index.
                if (piece < 0 || piece >= pieceCount) continue;
                // Any piece whose id or count differs from the set being collected discards that
                // set and starts a fresh one.
                if (id != dumpId || pieces?.Length != pieceCount)
                {
                    dumpId = id;
                    pieces = new byte[pieceCount][];
                    piecesReceived = 0;
                }

                // Duplicate pieces are skipped so they don't count twice.
                if (pieces[piece] != null) continue;
                pieces[piece] = data;
                piecesReceived++;
                if (piecesReceived < pieceCount) continue;

                // The size is each piece's length minus its 13-byte header, e.g. pieces of 60013
                // and 10013 bytes give 70000, copied in index order.
                var dump = new byte[pieces.Sum(p => p.Length - Server.dumpPieceHeaderBytes)];
                var offset = 0;
                foreach (var p in pieces)
                {
                    Buffer.BlockCopy(p, Server.dumpPieceHeaderBytes, dump, offset, p.Length - Server.dumpPieceHeaderBytes);
                    offset += p.Length - Server.dumpPieceHeaderBytes;
                }

                lock (mutex)
                {
                    // Overwrites any dump update hasn't taken yet, so only the newest is loaded.
                    receivedDump = dump;
                }
            }
        }
    }

    public override void Dispose()
    {
        // Clearing running before closing lets the receive loop treat the resulting exception as
        // shutdown.
        running = false;
        socket.Close();
        networkThread.Join();
    }
}
