public unsafe partial struct Node
{
    /// <summary>
    /// Each point takes two uints in _connectionPoints, the slot index then the generation, so
    /// point 2 is read from entries 4 and 5.
    /// </summary>
    public ConnectionPointHandle getConnectionPoint(int i)
    {
        return new ConnectionPointHandle {real = new SlabHandle {v = (int) _connectionPoints[i * 2], generation = _connectionPoints[i * 2 + 1]}};
    }

    public void addConnectionPoint(ConnectionPointHandle handle)
    {
        _connectionPoints[connectionPointCount * 2] = (uint) handle.real.v;
        _connectionPoints[connectionPointCount * 2 + 1] = handle.real.generation;
        connectionPointCount++;
    }
}
