/*
 * Runs the server's UDP traffic on networkThread: each pass receives at most one client packet,
 * then sends the newest world dump to active clients whenever it changes, and the player list
 * about every 16 ms. lastDump and lastPlayerDataList are read under mutex and the client table
 * under its own lock, and sending happens from copies taken there. receive records each client's
 * endpoint, last packet and time, and clients silent for over 3 s get nothing. Dispose clears
 * running, closes the socket and joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Server to client datagrams: playersMessage + PlayerDataList, or
// dumpPieceMessage + dump id, piece index, piece count (3 ints) + up to dumpPieceBytes of the world dump.
public unsafe partial class Server
{
    public const int port = 27777;
    public const byte playersMessage = 1;
    public const byte dumpPieceMessage = 2;
    /// <summary>
    /// 13 bytes, so a full piece is 60013 bytes, below UDP's 65507-byte payload limit.
    /// </summary>
    public const int dumpPieceHeaderBytes = 1 + 3 * sizeof(int);
    private const int dumpPieceBytes = 60000;

    private Thread networkThread;
    private volatile bool running = true;
    private readonly UdpClient socket = new(port);

    private static long getTimeMs()
    {
        return Environment.TickCount64;
    }

    private void networkThreadLoop()
    {
        // A 5 ms timeout keeps the sending half of the loop running even when no client writes.
        socket.Client.ReceiveTimeout = 5;
        byte[] dumpSent = null;
        var dumpId = 0;
        long playersSentMs = 0;
        var targets = new List<LocalClientData>();

        while (running)
        {
            try
            {
                receive();
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.ConnectionReset)
            {
            }
            catch (Exception) when (!running)
            {
                break;
            }

            var timeMs = getTimeMs();
            byte[] dump;
            PlayerDataList players;
            lock (mutex)
            {
                dump = lastDump;
                players = lastPlayerDataList;
            }

            targets.Clear();
            lock (clients)
            {
                foreach (var client in clients.Values)
                {
                    // stop sending to clients that left
                    if (timeMs - client.lastMessageReceivedMs > 3000) continue;
                    targets.Add(new LocalClientData
                    {
                        endPoint = client.endPoint, processedInputActionCount = client.processedInputActionCount
                    });
                }
            }

            try
            {
                // A reference comparison: a dump goes out only when a new array replaces lastDump,
                // and a client that becomes active afterwards waits for the next new one.
                if (dump != null && dump != dumpSent)
                {
                    dumpSent = dump;
                    // Ids start at 1; each new dump gets the next, which lets clients drop pieces
                    // of an older dump.
                    dumpId++;
                    foreach (var target in targets) sendDump(dump, dumpId, target.endPoint);
                }

                // The player list goes out at most every 16 ms of TickCount64 time.
                if (timeMs - playersSentMs >= 16)
                {
                    playersSentMs = timeMs;
                    var message = new byte[1 + sizeof(PlayerDataList)];
                    message[0] = playersMessage;
                    fixed (byte* bytes = message) *(PlayerDataList*)(bytes + 1) = players;
                    foreach (var target in targets) socket.Send(message, message.Length, target.endPoint);
                }
            }
            catch (Exception) when (!running)
            {
                break;
            }
        }
    }

    private void receive()
    {
        var endPoint = new IPEndPoint(IPAddress.Any, 0);
        var data = socket.Receive(ref endPoint);
        // Any datagram that isn't exactly one ClientToServerPacket is dropped; a valid one is
        // copied byte for byte into the struct.
        if (data.Length != sizeof(ClientToServerPacket)) return;

        ClientToServerPacket packet;
        fixed (byte* bytes = data) packet = *(ClientToServerPacket*)bytes;

        lock (clients)
        {
            // a player new to this server, or back with a new Client (its own socket and count): its actions count
            // from this packet on, as those it sent before went to the server that was there then
            if (!clients.TryGetValue(packet.playerData.id, out var client) || !endPoint.Equals(client.endPoint))
            {
                client = new ClientData { processedInputActionCount = packet.actionsSentCount };
                clients[packet.playerData.id] = client;
            }

            // Endpoint, time and packet are refreshed on every accepted packet, which keeps the
            // client inside the 3 s window.
            client.endPoint = endPoint;
            client.lastMessageReceivedMs = getTimeMs();
            client.lastReceivedPacket = packet;
        }
    }

    private void sendDump(byte[] dump, int dumpId, IPEndPoint endPoint)
    {
        // Ceiling division: 130000 bytes give (130000 + 59999) / 60000 = 3 pieces of 60000, 60000
        // and 10000; an empty dump gives 0 pieces and sends nothing.
        var pieceCount = (dump.Length + dumpPieceBytes - 1) / dumpPieceBytes;
        // One buffer serves every piece; only the index and payload change, and each Send passes
        // the exact length so older bytes beyond it stay unsent.
        var message = new byte[dumpPieceHeaderBytes + dumpPieceBytes];
        message[0] = dumpPieceMessage;
        BitConverter.TryWriteBytes(new Span<byte>(message, 1, 4), dumpId);
        BitConverter.TryWriteBytes(new Span<byte>(message, 9, 4), pieceCount);
        for (var piece = 0; piece < pieceCount; piece++)
        {
            var length = Math.Min(dumpPieceBytes, dump.Length - piece * dumpPieceBytes);
            BitConverter.TryWriteBytes(new Span<byte>(message, 5, 4), piece);
            Buffer.BlockCopy(dump, piece * dumpPieceBytes, message, dumpPieceHeaderBytes, length);
            socket.Send(message, dumpPieceHeaderBytes + length, endPoint);
        }
    }

    public override void Dispose()
    {
        // Clearing running before closing lets the loop treat the resulting exception as shutdown.
        running = false;
        socket.Close();
        networkThread.Join();
    }
}
