using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The server's list of connected players; switches the messages of one level group to one of
/// them on or off. Created lazily on first access to Instance.
/// </summary>
public class RenraVelNetwork
{
    private static readonly JCsLogger log = new JCsLogger(typeof(RenraVelNetwork));

    private static RenraVelNetwork instance;

    private List<NetworkPlayer> players = new List<NetworkPlayer>(20);

    public static RenraVelNetwork Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RenraVelNetwork();
            }
            return instance;
        }
    }

    /// <summary>
    /// Adding a player already in the list changes nothing.
    /// </summary>
    public void AddPlayer(NetworkPlayer player)
    {
        if (!players.Contains(player))
        {
            players.Add(player);
        }
        log.DebugFormat("Added player {0}:{1}, {2} players connected", player.ipAddress, player.port, players.Count);
    }

    public void RemovePlayer(NetworkPlayer player)
    {
        players.Remove(player);
        log.DebugFormat("Removed player {0}:{1}, {2} players connected", player.ipAddress, player.port, players.Count);
    }

    /// <summary>
    /// Only players still connected are switched; a request for one that has left is ignored.
    /// </summary>
    public void SetSendingEnabled(int group, NetworkPlayer player, bool enabled)
    {
        if (!players.Contains(player))
        {
            log.WarnFormat("Ignoring SetSendingEnabled(group={0}, enabled={1}) for unknown player {2}:{3}", group, enabled, player.ipAddress, player.port);
            return;
        }

        log.DebugFormat("SetSendingEnabled(group={0}, enabled={1}) for {2}:{3}", group, enabled, player.ipAddress, player.port);
        Network.SetSendingEnabled(player, group, enabled);
    }
}
