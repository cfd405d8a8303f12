using System.Collections;
using UnityEngine;

namespace Watchtowers
{
    /// <summary>
    ///   Reveals the map around a watchtower for the local player, once the player and the
    ///   minimap exist.
    /// </summary>
    public class WatchtowerReveal : MonoBehaviour
    {
        public float Radius = 200;

        private ZNetView nview;

        private void Awake()
        {
            // Taken in Awake so that Start can check it.
            nview = GetComponent<ZNetView>();
        }

        private IEnumerator Start()
        {
            // Only a piece with a valid ZNetView reveals anything.
            if (nview == null || !nview.IsValid())
                yield break;

            // Waits for the local player and the minimap; a dedicated server has neither, so it stops there.
            while (Player.m_localPlayer == null || Minimap.instance == null)
            {
                // Checked on every wait, so a dedicated server leaves the loop rather than waiting
                // forever.
                if (ZNet.instance != null && ZNet.instance.IsDedicated())
                    yield break;

                yield return new WaitForSeconds(1);
            }

            // Runs once for each tower when it loads, at the position it has then.
            Minimap.instance.Explore(transform.position, Radius);
        }
    }
}
