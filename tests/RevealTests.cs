/*
 * Places towers from the Hammer and steps GameLoop by hand while setting the static player,
 * minimap and network instances. The first test shows that the reveal waits for both a local
 * player and a minimap. The second shows that a dedicated server, or a tower made with network
 * init turned off, reveals nothing.
 */
using UnityEngine;
using Xunit;

namespace Watchtowers.Tests
{
    /// <summary>A placed tower revealing the map around it.</summary>
    public class RevealTests : HostTest
    {
        [Fact]
        public void A_placed_tower_reveals_its_radius_once_the_player_and_the_minimap_exist()
        {
            GameObject tower = Object.Instantiate(StartGame()[0], new Vector3(100, 0, 100), Quaternion.identity);

            var early = new GameObject("minimap").AddComponent<Minimap>();
            Minimap.instance = early;
            // With a minimap but no local player, two steps of the loop leave even the tower's own
            // spot unexplored.
            GameLoop.Advance(2);
            Assert.False(early.IsExplored(tower.transform.position));

            // Still waiting, now for the minimap.
            Player.m_localPlayer = new GameObject("player").AddComponent<Player>();
            Minimap.instance = null;
            GameLoop.Advance(2);

            Minimap.instance = new GameObject("minimap").AddComponent<Minimap>();
            GameLoop.Advance(2);
            // The wood tower's radius defaults to 300 m, so from x = 100 the point at 399 lies 299
            // m away and is explored, while the point at 401 lies 301 m away and is not.
            Assert.True(Minimap.instance.IsExplored(new Vector3(399, 0, 100)));
            Assert.False(Minimap.instance.IsExplored(new Vector3(401, 0, 100)));
        }

        [Fact]
        public void Nothing_is_revealed_on_a_dedicated_server_or_for_a_view_that_is_not_valid()
        {
            GameObject prefab = StartGame()[0];
            ZNet.instance = new GameObject("server").AddComponent<ZNet>();
            ZNet.instance.dedicated = true;
            Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            GameLoop.Advance(2);
            Player.m_localPlayer = new GameObject("player").AddComponent<Player>();
            Minimap.instance = new GameObject("minimap").AddComponent<Minimap>();
            GameLoop.Advance(2);
            Assert.False(Minimap.instance.IsExplored(Vector3.zero));

            // A placement ghost, with the player and the minimap there.
            ZNet.instance = null;
            // The flag is cleared right after this one instance is made, so only this tower is
            // built with ZNetView init turned off.
            ZNetView.m_forceDisableInit = true;
            Object.Instantiate(prefab, new Vector3(5000, 0, 0), Quaternion.identity);
            ZNetView.m_forceDisableInit = false;
            GameLoop.Advance(2);
            Assert.False(Minimap.instance.IsExplored(new Vector3(5000, 0, 0)));
        }
    }
}
