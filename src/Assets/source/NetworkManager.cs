using System;

public abstract class NetworkManager : IDisposable
{
    public abstract void update(World world, InputActionManager inputActionManager);

    public virtual void Dispose()
    {
    }

    // writes the player's slot: the one holding its id, else the first empty one
    public void updatePlayerData(World world, PlayerData playerData)
    {
        var slot = -1;
        // There are 32 slots. A matching id wins over an earlier empty slot; with neither, the
        // data is dropped.
        for (var i = 0; i < 32; i++)
        {
            var id = world.data.players.get(i).id;
            if (id == playerData.id)
            {
                slot = i;
                break;
            }

            if (slot == -1 && id == NetUid.Empty) slot = i;
        }

        if (slot != -1) world.data.players.set(slot, playerData);
    }
}
