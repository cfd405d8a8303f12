using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace Watchtowers
{
    /// <summary>
    ///   Puts a whole piece together out of vanilla pieces. The tower is one parent object, and every
    ///   part is a copy of its vanilla model under it.
    /// </summary>
    public static class TowerBuilder
    {
        /// <summary>
        ///   Assembles the parts under the tower and returns how many were built. Every part stands
        ///   on the ground level of the tower's own base model.
        /// </summary>
        public static int Build(GameObject tower, IEnumerable<TowerPart> parts)
        {
            // Measured once, before any part is added.
            float ground = GroundLevel(tower);
            // The ground level is taken from the base model alone, so the parts added below never
            // shift it.
            Jotunn.Logger.LogDebug($"{tower.name}: ground level {ground}");

            int built = 0;

            foreach (TowerPart part in parts)
            {
                // A part that cannot be built is skipped, so the count can be lower than the
                // number of parts given.
                if (AddPart(tower.transform, part, ground))
                    built++;
            }

            return built;
        }

        /// <summary>
        ///   Where the tower sits: the lowest point of its base model, or 0 when there is nothing to
        ///   measure.
        /// </summary>
        public static float GroundLevel(GameObject tower)
        {
            // Measured in the tower's own space; a base with no WearNTear, no m_new or no enabled
            // mesh counts as standing at 0.
            var wear = tower.GetComponent<WearNTear>();
            if (wear != null && wear.m_new != null && TryMeasure(tower.transform, wear.m_new, out Bounds bounds))
                return bounds.min.y;

            return 0;
        }

        /// <summary>
        ///   Puts a decorative fire on top of the tower, with its flames always lit.
        ///   The fire's base is added as a part; its flames (m_enabledObject) are copied out of the
        ///   vanilla prefab and placed relative to the base's foot.
        /// </summary>
        public static bool AddFire(GameObject tower, string prefabName, Vector3 bottom)
        {
            GameObject prefab = PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("Fire not found: " + prefabName);
                return false;
            }

            var fire = prefab.GetComponent<Fireplace>();
            GameObject enabledObject = fire != null ? fire.m_enabledObject : null;
            // A prefab with no Fireplace, or one without flames, adds nothing at all, not even the
            // base.
            if (enabledObject == null)
            {
                Jotunn.Logger.LogWarning("Fire has no flames to copy: " + prefabName);
                return false;
            }

            Transform root = tower.transform;
            // Measured again here, and it matches Build only while the base model stays the same.
            float ground = GroundLevel(tower);

            // The base is one of the parts, at its vanilla size.
            AddPart(root, new TowerPart(prefabName, bottom, Vector3.zero), ground);

            // The flames are offset from the same point the base was anchored on: the foot of its model.
            var fireWear = prefab.GetComponent<WearNTear>();
            // Stays at zero when the fire has no measurable model, so the flames keep their offset
            // from the prefab's root.
            Vector3 baseOffset = Vector3.zero;
            if (fireWear != null && fireWear.m_new != null &&
                TryMeasure(prefab.transform, fireWear.m_new, out Bounds baseBounds))
                baseOffset = new Vector3(baseBounds.center.x, baseBounds.min.y, baseBounds.center.z);

            // The flames' position in the prefab's space, taken from the base's foot, so they keep
            // the same place above the base wherever it is set.
            Vector3 flameOffset = prefab.transform.InverseTransformPoint(enabledObject.transform.position) -
                                  baseOffset;

            GameObject flame = Object.Instantiate(enabledObject, root);
            flame.name = "fire_" + prefabName;
            // For example, a FireBottom of (0, 8.3, 0) on a ground level of 0.2 puts the base's
            // foot at y 8.5 and the flames at their vanilla height above it.
            flame.transform.localPosition = bottom + new Vector3(0, ground, 0) + flameOffset;
            // The rotation is taken relative to the vanilla prefab's root.
            flame.transform.localRotation = Quaternion.Inverse(prefab.transform.rotation) *
                                            enabledObject.transform.rotation;
            flame.SetActive(true);

            // The flames get no colliders, so only the base's box collider blocks.
            foreach (Collider collider in flame.GetComponentsInChildren<Collider>(true))
                Object.DestroyImmediate(collider);

            // The search includes inactive children, so scripts on hidden parts of the flames go
            // as well.
            foreach (MonoBehaviour script in flame.GetComponentsInChildren<MonoBehaviour>(true))
            {
                string typeName = script.GetType().Name;

                // Only the light scripts stay; every other script goes.
                if (typeName != "LightFlicker" && typeName != "LightLod")
                    Object.DestroyImmediate(script);
            }

            return true;
        }

        /// <summary>A point light at the given position on the tower. Light only, no sound, no collider.</summary>
        public static void AddLight(GameObject tower, Vector3 position, Color color, float range, float intensity)
        {
            var light = new GameObject("beacon_light");
            light.transform.SetParent(tower.transform, false);
            light.transform.localPosition = position;

            var point = light.AddComponent<Light>();
            point.type = LightType.Point;
            point.color = color;
            point.range = range;
            point.intensity = intensity;
            point.shadows = LightShadows.None;
        }

        /// <summary>
        ///   One copy of a vanilla piece's model on the tower, turned, scaled to the part's size and
        ///   set on the part's bottom point.
        /// </summary>
        private static bool AddPart(Transform root, TowerPart part, float ground)
        {
            // Returns false without adding anything, so a missing prefab leaves no empty part
            // behind.
            GameObject prefab = PrefabManager.Instance.GetPrefab(part.Prefab);
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("Tower part not found: " + part.Prefab);
                return false;
            }

            var wear = prefab.GetComponent<WearNTear>();
            GameObject model = wear != null ? wear.m_new : null;

            if (model == null)
            {
                Jotunn.Logger.LogWarning("Tower part has no model to copy: " + part.Prefab);
                return false;
            }

            // The part holds the scale and the position, and the "turn" child under it holds the
            // rotation, so the scale factors apply along the tower's axes after the turn.
            var partObject = new GameObject("part_" + part.Prefab);
            partObject.transform.SetParent(root, false);

            var pivot = new GameObject("turn");
            pivot.transform.SetParent(partObject.transform, false);

            // Only the model is copied, stripped down to what renders.
            GameObject copy = Object.Instantiate(model, pivot.transform);
            copy.SetActive(true);
            StripToVisualsOnly(copy);

            // The measuring is done in the tower's space, so a part with no enabled mesh is
            // removed whole.
            if (!TryMeasure(root, copy, out Bounds bounds))
            {
                Jotunn.Logger.LogWarning("Tower part has no mesh: " + part.Prefab);
                Object.DestroyImmediate(partObject);
                return false;
            }

            // Turned a quarter when it is deeper than wide, so its length runs along x.
            float direction = bounds.size.z > bounds.size.x + 0.01f ? 90 : 0;
            pivot.transform.localRotation = Quaternion.Euler(0, direction + part.RotationY, 0);
            // Measured again after the turn, so the sizes below are along the tower's axes.
            TryMeasure(root, copy, out bounds);
            Jotunn.Logger.LogDebug($"Tower part {part.Prefab}: vanilla size {bounds.size}");

            // One factor per axis; an axis with no size given keeps its vanilla size.
            var factors = Vector3.one;
            // Sizes of 1 cm or less are not scaled, which keeps a flat side from dividing by
            // almost zero. For example, a 2 m mesh asked to be 4 m gets a factor of 2.
            if (part.Size.x > 0 && bounds.size.x > 0.01f) factors.x = part.Size.x / bounds.size.x;
            if (part.Size.y > 0 && bounds.size.y > 0.01f) factors.y = part.Size.y / bounds.size.y;
            if (part.Size.z > 0 && bounds.size.z > 0.01f) factors.z = part.Size.z / bounds.size.z;
            partObject.transform.localScale = factors;

            // After the scale: anchored on the scaled mesh, not on the one before.
            TryMeasure(root, copy, out bounds);
            var foot = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            Vector3 bottom = part.Bottom + new Vector3(0, ground, 0);
            // Added to the current position, so the foot of the mesh, centred in x and z, lands on
            // the bottom point.
            partObject.transform.localPosition += bottom - foot;

            // Measured once more so the collider fits the part as it finally stands.
            TryMeasure(root, copy, out bounds);
            AddBoxCollider(root, bounds, part.Prefab);

            return true;
        }

        /// <summary>
        ///   One box collider around the whole part, on the tower's layer.
        /// </summary>
        private static void AddBoxCollider(Transform root, Bounds bounds, string partName)
        {
            var blocker = new GameObject("collider_" + partName);
            // The collider goes on the tower's layer, so it behaves like the tower for whatever
            // checks that layer.
            blocker.layer = root.gameObject.layer;
            blocker.transform.SetParent(root, false);
            blocker.transform.localPosition = bounds.center;
            // The box is aligned with the tower's axes; it is the bounds of the turned mesh, so it
            // can be larger than a turned part.
            blocker.AddComponent<BoxCollider>().size = bounds.size;
        }

        /// <summary>Leaves only the renderers of the copy: colliders and scripts go.</summary>
        private static void StripToVisualsOnly(GameObject copy)
        {
            // The search includes inactive children, so copies of hidden objects are stripped as
            // well.
            foreach (Collider collider in copy.GetComponentsInChildren<Collider>(true))
                Object.DestroyImmediate(collider);

            foreach (MonoBehaviour script in copy.GetComponentsInChildren<MonoBehaviour>(true))
                Object.DestroyImmediate(script);

            // Without a LODGroup every LOD level would render at once, so the lower ones are
            // removed by their names.
            if (copy.GetComponentInChildren<LODGroup>(true) != null)
                return;

            // Renderers removed as part of an earlier object are Unity-null, so they are skipped.
            foreach (Renderer renderer in copy.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer == null)
                    continue;

                string name = renderer.gameObject.name.ToLowerInvariant();
                // Matched in lower case, so "LOD1" and "lod1" both go.
                if (name.Contains("lod1") || name.Contains("lod2") || name.Contains("lod3"))
                    Object.DestroyImmediate(renderer.gameObject);
            }
        }

        /// <summary>
        ///   The bounds of every enabled mesh in the object, in the root's local space: each mesh's
        ///   corners are folded through the root's world-to-local matrix.
        /// </summary>
        private static bool TryMeasure(Transform root, GameObject obj, out Bounds bounds)
        {
            // Stays at the default when no mesh counts, and false is returned.
            bounds = default;
            bool any = false;
            Matrix4x4 toRoot = root.worldToLocalMatrix;

            foreach (MeshFilter meshFilter in obj.GetComponentsInChildren<MeshFilter>(true))
            {
                MeshRenderer renderer = meshFilter.GetComponent<MeshRenderer>();
                // Meshes whose renderer is off are left out, so hidden parts of the model do not
                // widen the bounds.
                if (meshFilter.sharedMesh == null || renderer == null || !renderer.enabled)
                    continue;

                Matrix4x4 meshToRoot = toRoot * meshFilter.transform.localToWorldMatrix;
                Bounds meshBounds = meshFilter.sharedMesh.bounds;

                for (int corner = 0; corner < 8; corner++)
                {
                    // Bits 0, 1 and 2 of the corner number pick the sign on x, y and z, giving all
                    // eight corners of the box.
                    var offset = new Vector3((corner & 1) == 0 ? -1 : 1,
                                             (corner & 2) == 0 ? -1 : 1,
                                             (corner & 4) == 0 ? -1 : 1);
                    Vector3 meshPoint = meshBounds.center + Vector3.Scale(meshBounds.extents, offset);
                    Vector3 rootPoint = meshToRoot.MultiplyPoint3x4(meshPoint);

                    // The first corner starts the bounds at zero size, so the bounds never include
                    // the origin unless a corner lies there.
                    if (!any) { bounds = new Bounds(rootPoint, Vector3.zero); any = true; }
                    else bounds.Encapsulate(rootPoint);
                }
            }

            return any;
        }
    }
}
