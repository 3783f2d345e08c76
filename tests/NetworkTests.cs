/*
 * Exercises multiplayer from both sides. One test runs a server and a client as two separate game
 * processes, drives them with scripted key frames, and then loads both save files to compare them.
 * The other tests drive Client and Server objects inside this process over loopback UDP. Helpers
 * relay a client's queued actions to a server, and they build dump-piece messages by hand so a
 * client can be fed both well-formed and malformed world dumps.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static Worlds;

public unsafe class NetworkTests
{
    [Fact]
    public void aClientJoinsTheServersWorldAndItsActionsAreAppliedThere()
    {
        using var server = new HostProcess();
        using var client = new HostProcess();
        var world = empty();
        // This is the world's only prop, so slab 0 holds it, and the final check on slab 0 refers
        // to this collectable.
        collectable(world, PropPrototypeId.CollectablePowerCell, InventoryItemPrototypeId.PowerCell, 0, 1.45f, 2);
        Directory.CreateDirectory(server.profile);
        File.WriteAllBytes(Path.Join(server.profile, "save.bin"), world.save());
        Directory.CreateDirectory(client.profile);
        File.WriteAllText(Path.Join(client.profile, "settings.json"), "{\"serverAddress\": \"127.0.0.1\"}");

        server.start();
        server.frames(1, "U");
        server.frames(1, "H");
        server.frames(600);
        server.frames(1, "Y");
        client.start();
        client.frames(120);
        client.frames(1, "J");
        client.frames(150);
        client.frames(1, "Mouse0");
        client.frames(150);
        client.frames(1, "Y");
        client.frames(1, "L");

        // The client is finished first. Closing its input lets it quit while the server keeps
        // running until its own input is closed.
        var (clientCode, clientLog) = client.finish();
        var (serverCode, serverLog) = server.finish();
        Assert.Equal(0, clientCode);
        Assert.Equal(0, serverCode);
        Assert.Contains("Server is running...", serverLog);
        Assert.Contains("Add input action CollectCollectable", serverLog);
        Assert.Contains("127.0.0.1", File.ReadAllText(Path.Join(client.profile, "settings.json")));

        var joined = new World();
        joined.load(File.ReadAllBytes(Path.Join(client.profile, "save.bin")));
        Assert.Equal(1, joined.data.inventory.getCount(InventoryItemPrototypeId.PowerCell));
        Assert.True(joined.data.currentTick > 200);
        var hosted = new World();
        hosted.load(File.ReadAllBytes(Path.Join(server.profile, "save.bin")));
        Assert.Equal(1, hosted.data.inventory.getCount(InventoryItemPrototypeId.PowerCell));
        // Slab 0 held the only prop, so an unallocated slab shows that the server removed the
        // collectable after applying the client's collect action.
        Assert.False(hosted.props.slabs.get(0)->slabHeader.allocated);
    }

    // a client's frame with this many new actions, then the server's next frame: the actions the server takes
    static int relay(Client client, Server server, int actions)
    {
        var mine = new InputActionManager();
        for (int i = 0; i < actions; i++)
            mine.add(new CollectCollectableData());
        // A fresh World is used on each call, because only the number of actions that pass through
        // the network matters here.
        client.update(new World(), mine);
        // The pause gives the loopback datagrams time to arrive before the server reads them in a
        // single update.
        Thread.Sleep(200);
        var taken = new InputActionManager();
        server.update(new World(), taken);
        // This counts what the server queued on this one frame. For example, relay(client, server,
        // 2) is expected to return 2.
        return taken.inputActions.Count;
    }

    /// <summary>
    /// Lays out a dump-piece message: a type byte at offset 0, then the id, piece index and piece
    /// count as 4-byte integers at offsets 1, 5 and 9, in the machine's byte order as BitConverter
    /// writes them. The data follows from offset Server.dumpPieceHeaderBytes on.
    /// </summary>
    static byte[] dumpPiece(int id, int piece, int pieceCount, ReadOnlySpan<byte> data)
    {
        var message = new byte[Server.dumpPieceHeaderBytes + data.Length];
        message[0] = Server.dumpPieceMessage;
        BitConverter.TryWriteBytes(new Span<byte>(message, 1, 4), id);
        BitConverter.TryWriteBytes(new Span<byte>(message, 5, 4), piece);
        BitConverter.TryWriteBytes(new Span<byte>(message, 9, 4), pieceCount);
        data.CopyTo(new Span<byte>(message, Server.dumpPieceHeaderBytes, data.Length));
        return message;
    }

    // a world at this tick, sent as a dump in two pieces
    static void sendWorld(UdpClient from, IPEndPoint to, int id, ulong tick)
    {
        var world = new World();
        world.data.currentTick = tick;
        var dump = world.save();
        // The save is split at its midpoint. For a 101-byte dump, piece 0 carries 50 bytes and
        // piece 1 carries 51.
        from.Send(dumpPiece(id, 0, 2, dump.AsSpan(0, dump.Length / 2)), to);
        from.Send(dumpPiece(id, 1, 2, dump.AsSpan(dump.Length / 2)), to);
    }

    [Fact]
    public void aClientLoadsOnlyWellFormedDumpsFromItsServer()
    {
        Scene.start(null);
        // The test plays the server itself on Server.port, so it can send any datagram it chooses
        // to the client.
        using var server = new UdpClient(Server.port);
        using var stranger = new UdpClient(0);
        using var client = new Client("127.0.0.1");
        var world = new World();
        // The client's first update sends something to the server port. Receiving it reveals the
        // client's endpoint, which the test then replies to.
        client.update(world, new InputActionManager());
        var clientEndPoint = new IPEndPoint(IPAddress.Any, 0);
        server.Receive(ref clientEndPoint);

        // The client must ignore both of these: a whole dump sent from a socket other than the
        // server's, and a piece with index 3 in a count of 1 that carries no data.
        sendWorld(stranger, clientEndPoint, 1, 7);
        server.Send(dumpPiece(2, 3, 1, default), clientEndPoint);
        Thread.Sleep(200);
        client.update(world, new InputActionManager());
        // A tick that is still 0 shows that neither message was loaded.
        Assert.Equal(0ul, world.data.currentTick);

        // A well-formed two-piece dump from the server's endpoint is loaded and replaces the tick
        // with 42.
        sendWorld(server, clientEndPoint, 3, 42);
        Thread.Sleep(200);
        client.update(world, new InputActionManager());
        Assert.Equal(42ul, world.data.currentTick);
    }

    [Fact]
    public void aClientThatJoinsAgainHasItsNextActionApplied()
    {
        Scene.start(null);
        using var server = new Server();
        using (var left = new Client("127.0.0.1"))
        {
            // Each counted relay is preceded by an empty one, so the assertion counts only the
            // actions sent after that first exchange.
            relay(left, server, 0);
            Assert.Equal(2, relay(left, server, 2));
        }
        // A new client joins from the same address after the first client is disposed, and its
        // single action must still be applied.
        using var again = new Client("127.0.0.1");
        relay(again, server, 0);
        Assert.Equal(1, relay(again, server, 1));
    }

    [Fact]
    public void aServerHostedAgainAppliesNoneOfTheClientsEarlierActions()
    {
        Scene.start(null);
        using var client = new Client("127.0.0.1");
        using (var first = new Server())
        {
            relay(client, first, 0);
            Assert.Equal(2, relay(client, first, 2));
        }
        // A second server opens after the first one is disposed. The client's two earlier actions
        // must not reappear, so an empty relay must yield 0 and a single action must yield 1.
        using var second = new Server();
        Assert.Equal(0, relay(client, second, 0));
        Assert.Equal(1, relay(client, second, 1));
    }
}
