using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Watchtowers;
using Xunit;

// The stand-ins hold static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Watchtowers.Tests
{
    /// <summary>
    ///   Each test starts clean, in a temporary folder for its settings file, and joins the plug-in
    ///   as the host does.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected const string SettingsFile = "BepInEx/config/ixradex.Watchtowers.cfg";
        private readonly string previousFolder = Directory.GetCurrentDirectory();
        private readonly string folder = Directory.CreateTempSubdirectory("watchtowers").FullName;

        protected HostTest()
        {
            GameWorld.Reset();
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(folder, true);
        }

        /// <summary>Loads the plug-in, starts the world and returns the towers on the Hammer.</summary>
        protected static List<GameObject> StartGame()
        {
            Chainloader.LoadPlugins(typeof(TowerBuilder).Assembly);
            GameWorld.Start();
            return GameWorld.PieceTables["Hammer"];
        }

        protected static void WriteSettings(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllText(SettingsFile, text);
        }

        protected static Transform Child(GameObject tower, string name) =>
            tower.GetComponentsInChildren<Transform>(true).FirstOrDefault(child => child.gameObject.name == name);

        protected static void AssertNear(Vector3 expected, Vector3 actual) =>
            Assert.True(Math.Abs(expected.x - actual.x) < 0.001f && Math.Abs(expected.y - actual.y) < 0.001f &&
                        Math.Abs(expected.z - actual.z) < 0.001f, $"expected {expected}, was {actual}");
    }
}
