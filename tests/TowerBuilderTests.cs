/*
 * Calls TowerBuilder's static Build, AddFire and AddLight directly on bare objects or on a cloned
 * vanilla prefab, without loading the plug-in through StartGame. Each test first edits a vanilla
 * model through Model, changing its mesh bounds, its renderer or its children. It then reads back
 * what the builder put on the tower: names, sizes, positions and the returned count.
 */
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace Watchtowers.Tests
{
    /// <summary>How the builder sets parts, fires and lights on a tower made of vanilla prefabs.</summary>
    public class TowerBuilderTests : HostTest
    {
        /// <summary>
        /// The base constructor resets the world first, and starting it here gives PrefabManager
        /// the vanilla prefabs that Model and the parts look up.
        /// </summary>
        public TowerBuilderTests()
        {
            GameWorld.Start();
        }

        [Fact]
        public void A_part_is_turned_scaled_and_set_on_its_bottom_point()
        {
            // A wall deeper than wide gets a quarter turn, and its own turn on top of that.
            Model("woodwall").GetComponent<MeshFilter>().sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(0.25f, 2, 2));
            GameObject tower = Object.Instantiate(PrefabManager.Instance.GetPrefab("wood_pole_log_4"), Vector3.zero, Quaternion.identity);

            // The part is a woodwall with a bottom point of (1, 3, 2), sizes of (0, 0, 4) and a
            // turn of 90, and the returned 1 counts the parts placed.
            Assert.Equal(1, TowerBuilder.Build(tower, new[] { new TowerPart("woodwall", new Vector3(1, 3, 2), new Vector3(0, 0, 4), 90) }));

            // Its length along z scaled to 4, the sizes given as zero kept, and its foot on the bottom
            // point above the foot of the base at -2: the collider holds it all.
            BoxCollider collider = Child(tower, "collider_woodwall").GetComponent<BoxCollider>();
            AssertNear(new Vector3(0.25f, 2, 4), collider.size);
            // y = -2 + 3 for the foot, plus half of the 2 m height, gives 2, and x and z come
            // straight from the bottom point.
            AssertNear(new Vector3(1, 2, 2), collider.transform.localPosition);
        }

        [Fact]
        public void A_missing_prefab_or_a_model_with_no_enabled_mesh_leaves_nothing_behind()
        {
            Model("woodwall").GetComponent<MeshRenderer>().enabled = false;
            var tower = new GameObject("tower");

            // The first prefab does not exist and the second has no enabled renderer, so neither
            // part counts and the result is 0.
            Assert.Equal(0, TowerBuilder.Build(tower, new[] { new TowerPart("no_such_piece", Vector3.zero, Vector3.zero),
                                                              new TowerPart("woodwall", Vector3.zero, Vector3.zero) }));
            // Only the tower's own transform is left, so a failed part leaves no child or collider
            // behind.
            Assert.Single(tower.GetComponentsInChildren<Transform>(true));
        }

        [Fact]
        public void Lower_LOD_renderers_are_removed_only_where_there_is_no_LODGroup()
        {
            var lod = new GameObject("woodwall_LOD1");
            lod.transform.SetParent(Model("woodwall").transform, false);
            lod.AddComponent<MeshRenderer>();
            var parts = new[] { new TowerPart("woodwall", Vector3.zero, Vector3.zero) };

            var plain = new GameObject("plain");
            TowerBuilder.Build(plain, parts);
            // The group is added after the plain tower is built, so the same part is built once
            // without and once with a LODGroup on its model.
            Model("woodwall").AddComponent<LODGroup>();
            var grouped = new GameObject("grouped");
            TowerBuilder.Build(grouped, parts);

            Assert.Null(Child(plain, "woodwall_LOD1"));
            Assert.NotNull(Child(grouped, "woodwall_LOD1"));
        }

        [Fact]
        public void A_fire_without_flames_adds_nothing()
        {
            var tower = new GameObject("tower");
            // A woodwall has no flames to copy, so AddFire returns false and adds no child.
            Assert.False(TowerBuilder.AddFire(tower, "woodwall", Vector3.zero));
            Assert.Single(tower.GetComponentsInChildren<Transform>(true));
        }

        [Fact]
        public void AddLight_puts_a_point_light_on_the_tower()
        {
            var tower = new GameObject("tower");
            TowerBuilder.AddLight(tower, new Vector3(0, 9, 0), new Color(1, 0.5f, 0), 20, 2);

            Light light = tower.GetComponentInChildren<Light>(true);
            AssertNear(new Vector3(0, 9, 0), light.transform.position);
            Assert.Equal((LightType.Point, 0.5f, 20f, 2f, LightShadows.None),
                         (light.type, light.color.g, light.range, light.intensity, light.shadows));
        }

        private static GameObject Model(string prefab) => PrefabManager.Instance.GetPrefab(prefab).GetComponent<WearNTear>().m_new;
    }
}
