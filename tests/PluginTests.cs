using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Watchtowers.Tests
{
    /// <summary>The plug-in as the host joins it: its settings, its towers on the Hammer, their fires and icons.</summary>
    public class PluginTests : HostTest
    {
        [Fact]
        public void Settings_are_written_to_the_config_file_and_read_from_it()
        {
            StartGame();
            string written = File.ReadAllText(SettingsFile);
            foreach (string line in new[] { "[Reveal radius]", "Wood = 300", "Stone = 600", "Marble = 1200", "[Visuals]", "Fire on top = True" })
                Assert.Contains(line, written);

            WriteSettings(written.Replace("Marble = 1200", "Marble = 700"));
            GameWorld.Reset();
            Assert.Equal("Reveals the surrounding land (700 m).", StartGame()[2].GetComponent<Piece>().m_description);
        }

        [Fact]
        public void Radius_settings_are_kept_within_50_to_5000()
        {
            WriteSettings("[Reveal radius]\nWood = 10\nStone = 9000\n");
            List<GameObject> towers = StartGame();
            Assert.Equal(50, towers[0].GetComponent<WatchtowerReveal>().Radius);
            Assert.Equal(5000, towers[1].GetComponent<WatchtowerReveal>().Radius);
        }

        [Fact]
        public void The_three_towers_are_added_to_the_hammer_once()
        {
            List<GameObject> towers = StartGame();
            // The world starting again adds nothing more.
            GameWorld.Start();

            Piece[] pieces = towers.Select(tower => tower.GetComponent<Piece>()).ToArray();
            Assert.Equal(new[] { "Wood Watchtower", "Stone Watchtower", "Marble Watchtower" }, pieces.Select(piece => piece.m_name));
            Assert.Equal("Reveals the surrounding land (600 m).", pieces[1].m_description);
            Assert.All(pieces, piece => Assert.Equal("Misc", piece.m_category));
            Assert.Equal(new[] { "piece_workbench", "piece_stonecutter", "piece_stonecutter" },
                         pieces.Select(piece => piece.m_craftingStation));
            Assert.Equal(new[] { ("BlackMarble", 20), ("FineWood", 10) }, pieces[2].m_resources);
        }

        [Fact]
        public void Each_tower_is_built_from_its_parts_on_its_ground_level()
        {
            List<GameObject> towers = StartGame();
            // The parts of each design and the fire's base, each with its box collider.
            Assert.Equal(new[] { 50, 30, 12 }, towers.Select(tower => Count(tower, "part_")));
            Assert.Equal(new[] { 50, 30, 12 }, towers.Select(tower => Count(tower, "collider_")));

            // The floor at 8 m above the foot of the base at -2, scaled from 2 x 0.25 x 2.
            Transform floor = Child(towers[0], "collider_wood_floor");
            AssertNear(new Vector3(0, 6.15f, 0), floor.localPosition);
            AssertNear(new Vector3(4.4f, 0.3f, 4.4f), floor.GetComponent<BoxCollider>().size);
            // A post keeps its vanilla width and depth.
            AssertNear(new Vector3(0.3f, 1.5f, 0.3f), Child(towers[0], "collider_wood_pole_log").GetComponent<BoxCollider>().size);
        }

        [Fact]
        public void A_lit_fire_stands_on_top_with_only_its_light_scripts()
        {
            Transform flames = Child(StartGame()[0], "fire_piece_groundtorch_wood");

            // At 8.3 m above the ground level of -2, and 1.3 m above the foot of the torch as in its prefab.
            AssertNear(new Vector3(0, 7.6f, 0), flames.localPosition);
            Assert.True(flames.gameObject.activeSelf);
            Assert.NotNull(flames.GetComponent<Light>());
            Assert.Equal(new[] { "LightFlicker", "LightLod" },
                         flames.gameObject.GetComponentsInChildren<MonoBehaviour>(true).Select(script => script.GetType().Name));
            Assert.Empty(flames.gameObject.GetComponentsInChildren<Collider>(true));
        }

        [Fact]
        public void No_fire_is_put_on_top_when_the_setting_is_off()
        {
            WriteSettings("[Visuals]\nFire on top = false\n");
            Assert.All(StartGame(), tower => Assert.Null(tower.GetComponentInChildren<Light>(true)));
        }

        [Fact]
        public void Each_tower_shows_its_icon_from_the_dll()
        {
            // The placeholder images are 64 x 64; the vanilla icons are 32 x 32.
            Assert.All(StartGame(), tower => Assert.Equal((64, 64),
                (tower.GetComponent<Piece>().m_icon.texture.width, tower.GetComponent<Piece>().m_icon.texture.height)));
        }

        private static int Count(GameObject tower, string prefix) =>
            tower.GetComponentsInChildren<Transform>(true).Count(child => child.gameObject.name.StartsWith(prefix));
    }
}
