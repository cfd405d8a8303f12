/*
 * Registers three watchtower building pieces with the hammer once the game's vanilla prefabs are
 * available. Awake reads each tier's reveal radius and the fire toggle from config, then hooks
 * AddWatchtowers to the vanilla-prefabs event. AddTower turns each tier into a CustomPiece cloned
 * from a vanilla base prefab. It then assembles the design's parts onto that piece with
 * TowerBuilder, adds the fire when enabled, attaches WatchtowerReveal with the tier's radius and
 * registers the piece. Config values are read only at registration, which is why changing them
 * needs a restart.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Watchtowers
{
    /// <summary>
    ///   Watchtowers: three kinds of watchtower that reveal the map around them.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    internal class WatchtowersPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "ixradex.Watchtowers";
        public const string PluginName = "Watchtowers";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Each radius goes into both the piece's description text and its reveal radius.
        /// </summary>
        private ConfigEntry<float> woodRadius;
        private ConfigEntry<float> stoneRadius;
        private ConfigEntry<float> marbleRadius;
        private ConfigEntry<bool> showFire;

        private void Awake()
        {
            woodRadius = BindRadius("Wood", 300);
            stoneRadius = BindRadius("Stone", 600);
            marbleRadius = BindRadius("Marble", 1200);
            showFire = Config.Bind("Visuals", "Fire on top", true,
                "Show an always-lit decorative fire on top of each watchtower. Restart the game after changing.");

            PrefabManager.OnVanillaPrefabsAvailable += AddWatchtowers;
            Jotunn.Logger.LogInfo("Watchtowers loaded");
        }

        private ConfigEntry<float> BindRadius(string tier, float defaultValue)
        {
            // The range limits each radius to between 50 and 5000 metres.
            return Config.Bind("Reveal radius", tier, defaultValue,
                new ConfigDescription($"Meters of map revealed around a {tier} Watchtower. Restart the game after changing.",
                    new AcceptableValueRange<float>(50, 5000)));
        }

        private void AddWatchtowers()
        {
            AddTower("piece_watchtower_wood", "wood_pole_log_4", "Wood Watchtower", "watchtower_wood.png",
                CraftingStations.Workbench, woodRadius.Value, TowerDesigns.Wood(),
                new RequirementConfig("Wood", 30, 0, true));

            AddTower("piece_watchtower_stone", "stone_pillar", "Stone Watchtower", "watchtower_stone.png",
                CraftingStations.Stonecutter, stoneRadius.Value, TowerDesigns.Stone(),
                new RequirementConfig("Stone", 30, 0, true), new RequirementConfig("Wood", 10, 0, true));

            AddTower("piece_watchtower_marble", "blackmarble_column_1", "Marble Watchtower", "watchtower_marble.png",
                CraftingStations.Stonecutter, marbleRadius.Value, TowerDesigns.Marble(),
                new RequirementConfig("BlackMarble", 20, 0, true), new RequirementConfig("FineWood", 10, 0, true));

            // Unhooking after the first run means the three pieces are registered only once, even
            // if the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddWatchtowers;
        }

        private void AddTower(string prefabName, string basePrefab, string displayName, string iconFile,
                              string craftingStation, float radius, TowerDesign design,
                              params RequirementConfig[] requirements)
        {
            var config = new PieceConfig
            {
                Name = displayName,
                Description = $"Reveals the surrounding land ({radius} m).",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                CraftingStation = craftingStation,
                Requirements = requirements
            };

            // When loading fails, config.Icon stays unset and the piece keeps the icon it would
            // otherwise get.
            Sprite icon = LoadEmbeddedSprite(iconFile);
            if (icon != null)
                config.Icon = icon;

            var piece = new CustomPiece(prefabName, basePrefab, config);

            // The parts are built onto the prefab itself before registration, so every placed copy
            // of the piece already carries them.
            int parts = TowerBuilder.Build(piece.PiecePrefab, design.Parts);
            Jotunn.Logger.LogInfo($"{displayName}: built from {parts} parts");

            // The result of AddFire is ignored, so a missing fire prefab only logs a warning and
            // the tower is built without fire.
            if (showFire.Value && design.FirePrefab != null)
                TowerBuilder.AddFire(piece.PiecePrefab, design.FirePrefab, design.FireBottom);

            // The radius is copied here, so later config changes don't reach pieces already
            // registered.
            piece.PiecePrefab.AddComponent<WatchtowerReveal>().Radius = radius;
            PieceManager.Instance.AddPiece(piece);
        }

        /// <summary>
        /// Looked up once by reflection from its assembly-qualified name. It stays null when the
        /// type or method isn't found, and LoadEmbeddedSprite checks for that.
        /// </summary>
        private static readonly MethodInfo LoadImageMethod =
            Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")?
                .GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });

        private static Sprite LoadEmbeddedSprite(string fileName)
        {
            if (LoadImageMethod == null)
            {
                Jotunn.Logger.LogWarning("Could not find Unity's LoadImage method; using vanilla icons.");
                return null;
            }

            var assembly = Assembly.GetExecutingAssembly();
            // Matching by the end of the name ignores the namespace prefix that resource names
            // carry. If several names match, the first one is used.
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(fileName));
            if (resource == null)
            {
                Jotunn.Logger.LogWarning("Icon not found inside the dll: " + fileName);
                return null;
            }

            using (var stream = assembly.GetManifestResourceStream(resource))
            using (var memory = new System.IO.MemoryStream())
            {
                stream.CopyTo(memory);
                // LoadImage replaces the 2×2 texture with the decoded image, so width and height
                // are read only after that call.
                var texture = new Texture2D(2, 2);
                LoadImageMethod.Invoke(null, new object[] { texture, memory.ToArray() });
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
