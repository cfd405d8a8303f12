// Stand-in for the Jotunn modding library: a plain replacement, not Jotunn itself, with the
// logger, the prefab and piece managers, the custom piece and the configs the plug-in uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "Jotunn";
    }

    /// <summary>A line on the console for each message, with its level.</summary>
    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine("[Info] " + data);

        public static void LogWarning(object data) => Console.WriteLine("[Warning] " + data);

        public static void LogDebug(object data) => Console.WriteLine("[Debug] " + data);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    /// <summary>
    ///   Held as declared: the handshake it asks for happens between a game client and its server,
    ///   which are not here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel enforceModOnClients, VersionStrictness enforceVersion)
        {
            Level = enforceModOnClients;
            Strictness = enforceVersion;
        }

        public CompatibilityLevel Level { get; }

        public VersionStrictness Strictness { get; }
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; }
        public Sprite Icon { get; set; }
    }

    public class RequirementConfig
    {
        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public string Item { get; }
        public int Amount { get; }
        public int AmountPerLevel { get; }
        public bool Recover { get; }
    }

    public static class PieceTables
    {
        public const string Hammer = "Hammer";
    }

    public static class PieceCategories
    {
        public const string Misc = "Misc";
    }

    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
        public const string Stonecutter = "piece_stonecutter";
    }
}

namespace Jotunn.Entities
{
    /// <summary>A new piece: a copy of a vanilla prefab under its own name, carrying its config.</summary>
    public class CustomPiece
    {
        // An inactive holder, so the copies never come alive themselves.
        private static GameObject holder;

        public CustomPiece(string name, string basePrefabName, PieceConfig pieceConfig)
        {
            if (holder == null)
            {
                holder = new GameObject("CustomPieces");
                holder.SetActive(false);
            }

            PiecePrefab = UnityEngine.Object.Instantiate(Managers.PrefabManager.Instance.GetPrefab(basePrefabName),
                                                         holder.transform);
            PiecePrefab.name = name;
            PieceTable = pieceConfig.PieceTable;

            var piece = PiecePrefab.GetComponent<Piece>();
            piece.m_name = pieceConfig.Name;
            piece.m_description = pieceConfig.Description;
            piece.m_category = pieceConfig.Category;
            piece.m_craftingStation = pieceConfig.CraftingStation;
            piece.m_resources = pieceConfig.Requirements.Select(requirement => (requirement.Item, requirement.Amount)).ToArray();
            // Without an icon of its own the piece keeps the vanilla one.
            if (pieceConfig.Icon != null)
                piece.m_icon = pieceConfig.Icon;
        }

        public GameObject PiecePrefab { get; }

        internal string PieceTable { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        /// <summary>Raised when the game's vanilla prefabs exist: each time its world starts.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>The game's prefab by name, or null.</summary>
        public GameObject GetPrefab(string name) =>
            GameWorld.Prefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;

        internal static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        internal static void Reset() => OnVanillaPrefabsAvailable = null;
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        /// <summary>Puts the piece on the piece table that its config names.</summary>
        public void AddPiece(CustomPiece customPiece)
        {
            if (!GameWorld.PieceTables.TryGetValue(customPiece.PieceTable, out List<GameObject> table))
                GameWorld.PieceTables[customPiece.PieceTable] = table = new List<GameObject>();

            table.Add(customPiece.PiecePrefab);
        }
    }
}
