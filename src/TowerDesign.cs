using System.Collections.Generic;
using UnityEngine;

namespace Watchtowers
{
    /// <summary>One piece of a tower: a vanilla prefab and the size to scale it to.</summary>
    public class TowerPart
    {
        public string Prefab;
        public Vector3 Bottom;
        /// <summary>
        /// A zero on an axis keeps the vanilla size on that axis.
        /// </summary>
        public Vector3 Size;
        /// <summary>
        /// Degrees about y, added to the quarter turn the builder may already apply.
        /// </summary>
        public float RotationY;

        public TowerPart(string prefab, Vector3 bottom, Vector3 size, float rotationY = 0)
        {
            Prefab = prefab;
            Bottom = bottom;
            Size = size;
            RotationY = rotationY;
        }
    }

    /// <summary>The parts of a tower, and where its fire goes.</summary>
    public class TowerDesign
    {
        public string FirePrefab;
        public Vector3 FireBottom;
        /// <summary>
        /// Parts are built in list order.
        /// </summary>
        public List<TowerPart> Parts = new List<TowerPart>();
    }

    /// <summary>
    ///   Three towers, all built out of vanilla pieces:
    ///   - Wood:   four rings of wooden walls under a floor at eight metres, with posts around its edge
    ///   - Stone:  five rings of stone walls under a floor at ten metres, with posts around its edge
    ///   - Marble: a column six cubes tall under a floor at twelve metres, with a post at each corner
    /// </summary>
    public static class TowerDesigns
    {
        public static TowerDesign Wood()
        {
            var design = new TowerDesign();

            // Four rings of wall panels, two a side, each ring two metres tall.
            for (int level = 0; level < 4; level++)
                design.Parts.AddRange(WallRing("woodwall", level * 2f, 1.9f, 4f, 2f, 0.4f, 2, overlap: 0.15f));

            // The floor on top, a little wider than the walls.
            design.Parts.Add(new TowerPart("wood_floor", new Vector3(0, 8, 0), new Vector3(4.4f, 0.3f, 4.4f)));

            // Posts along the edge of the floor.
            var pole = new Vector3(0, 1.5f, 0);
            // Five posts at x -2 to 2 on each of the z edges; those include the corners.
            for (int i = 0; i < 5; i++)
            {
                float position = -2 + i;
                design.Parts.Add(new TowerPart("wood_pole_log", new Vector3(position, 8, 2), pole));
                design.Parts.Add(new TowerPart("wood_pole_log", new Vector3(position, 8, -2), pole));
            }

            // Only z -1 to 1 on the x edges, so the corners are not posted twice.
            for (int i = 1; i < 4; i++)
            {
                float position = -2 + i;
                design.Parts.Add(new TowerPart("wood_pole_log", new Vector3(2, 8, position), pole));
                design.Parts.Add(new TowerPart("wood_pole_log", new Vector3(-2, 8, position), pole));
            }

            design.FirePrefab = "piece_groundtorch_wood";
            design.FireBottom = new Vector3(0, 8.3f, 0);

            return design;
        }

        public static TowerDesign Stone()
        {
            var design = new TowerDesign();

            // Five rings of stone walls, each two metres tall.
            for (int level = 0; level < 5; level++)
                design.Parts.AddRange(Ring("stone_wall_4x2", level * 2f, 1.75f, 4f, 2f));

            design.Parts.Add(new TowerPart("stone_floor_2x2", new Vector3(0, 10, 0), new Vector3(4.4f, 0.4f, 4.4f)));

            // Posts at the corners and the middles of the floor's edge.
            var post = new Vector3(0.8f, 1.5f, 0.8f);
            // The middles of the edges are added below, making eight posts in all.
            foreach (Vector3 corner in Corners(2, 10))
                design.Parts.Add(new TowerPart("stone_wall_1x1", corner, post));

            design.Parts.Add(new TowerPart("stone_wall_1x1", new Vector3(0, 10, 2), post));
            design.Parts.Add(new TowerPart("stone_wall_1x1", new Vector3(0, 10, -2), post));
            design.Parts.Add(new TowerPart("stone_wall_1x1", new Vector3(2, 10, 0), post));
            design.Parts.Add(new TowerPart("stone_wall_1x1", new Vector3(-2, 10, 0), post));

            design.FirePrefab = "piece_groundtorch_green";
            design.FireBottom = new Vector3(0, 10.4f, 0);

            return design;
        }

        public static TowerDesign Marble()
        {
            var design = new TowerDesign();

            // A column of six cubes, one on top of the other.
            for (int level = 0; level < 6; level++)
            {
                // A cube 2 m tall at every 2 m, so the column ends at 12 m, where the floor sits.
                design.Parts.Add(new TowerPart("blackmarble_2x2x2", new Vector3(0, level * 2f, 0),
                                               new Vector3(2.2f, 2f, 2.2f)));
            }

            // A square floor on top, wider than the column, with a post at each corner.
            design.Parts.Add(new TowerPart("blackmarble_floor", new Vector3(0, 12, 0), new Vector3(3.4f, 0.4f, 3.4f)));

            foreach (Vector3 corner in Corners(1.4f, 12))
                design.Parts.Add(new TowerPart("blackmarble_1x1", corner, new Vector3(0.7f, 1.5f, 0.7f)));

            design.FirePrefab = "piece_groundtorch_blue";
            design.FireBottom = new Vector3(0, 12.4f, 0);

            return design;
        }

        private static IEnumerable<Vector3> Corners(float half, float y)
        {
            yield return new Vector3(half, y, half);
            yield return new Vector3(-half, y, half);
            yield return new Vector3(half, y, -half);
            yield return new Vector3(-half, y, -half);
        }

        /// <summary>
        ///   A square of panels around the middle. Neighbouring panels overlap, and their faces would
        ///   z-fight, so every other panel is 2 cm thicker.
        /// </summary>
        private static IEnumerable<TowerPart> WallRing(string prefab, float y, float half, float length, float height,
                                                       float thickness, int panelsPerSide, float overlap = 0)
        {
            float panel = length / panelsPerSide;
            // The number of the ring, used so the thicker panels swap places from one ring to the
            // next. For example, y 4 with a height of 2 is level 2.
            int level = Mathf.RoundToInt(y / height);

            for (int i = 0; i < panelsPerSide; i++)
            {
                // Panel centres along one side. For example, a length of 4 with two panels gives
                // -1 and 1.
                float offset = -length / 2 + panel * (i + 0.5f);
                float width = panel + overlap;
                float tall = height + overlap;
                // A thickness of zero keeps the vanilla depth, with no 2 cm step.
                float depth = thickness > 0 ? thickness + ((i + level) % 2) * 0.02f : 0;

                yield return new TowerPart(prefab, new Vector3(offset, y, half), new Vector3(width, tall, depth));
                yield return new TowerPart(prefab, new Vector3(offset, y, -half), new Vector3(width, tall, depth));
                // The panels along the x sides swap width and depth and turn a quarter.
                yield return new TowerPart(prefab, new Vector3(half, y, offset), new Vector3(depth, tall, width), 90);
                yield return new TowerPart(prefab, new Vector3(-half, y, offset), new Vector3(depth, tall, width), 90);
            }
        }

        private static IEnumerable<TowerPart> Ring(string prefab, float y, float half, float length, float height)
        {
            yield return new TowerPart(prefab, new Vector3(0, y, half), new Vector3(length, height, 0));
            yield return new TowerPart(prefab, new Vector3(0, y, -half), new Vector3(length, height, 0));
            yield return new TowerPart(prefab, new Vector3(half, y, 0), new Vector3(0, height, length), 90);
            yield return new TowerPart(prefab, new Vector3(-half, y, 0), new Vector3(0, height, length), 90);
        }
    }
}
