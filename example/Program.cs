// The start: it plays the host's part and no more. It loads the plug-in as the loader does, starts
// the stand-in game world, lists what the Hammer offers and places one of each tower.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Watchtowers;

// The loader loads the plug-in from its assembly; its settings file is read, or written, now.
Chainloader.LoadPlugins(Assembly.Load("Watchtowers"));

// The vanilla prefabs come to exist, and the plug-in adds its towers.
GameWorld.Start();

List<GameObject> towers = GameWorld.PieceTables["Hammer"];
foreach (GameObject tower in towers)
{
    var piece = tower.GetComponent<Piece>();
    string cost = string.Join(", ", piece.m_resources.Select(resource => $"{resource.Item} x{resource.Amount}"));
    int parts = tower.GetComponentsInChildren<Transform>(true).Count(part => part.gameObject.name.StartsWith("part_"));
    bool fire = tower.GetComponentInChildren<Light>(true) != null;
    Console.WriteLine($"{piece.m_name}: {piece.m_description}");
    Console.WriteLine($"  {piece.m_category}, at {piece.m_craftingStation}, costs {cost}, " +
                      $"icon {piece.m_icon.texture.width}x{piece.m_icon.texture.height}, " +
                      $"{parts} parts, fire on top: {(fire ? "yes" : "no")}");
}

// One of each far apart, so that no radius reaches another tower's points.
GameObject[] placed = towers.Select((tower, i) =>
    UnityEngine.Object.Instantiate(tower, new Vector3(20000 * i, 0, 0), Quaternion.identity)).ToArray();

// The towers wait for the local player and the minimap.
GameLoop.Advance(0.5f);
Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
Minimap.instance = new GameObject("Minimap").AddComponent<Minimap>();
GameLoop.Advance(3);

foreach (GameObject tower in placed)
{
    float radius = tower.GetComponent<WatchtowerReveal>().Radius;
    Vector3 at = tower.transform.position;
    bool inside = Minimap.instance.IsExplored(at + new Vector3(radius - 1, 0, 0));
    bool outside = Minimap.instance.IsExplored(at + new Vector3(radius + 1, 0, 0));
    Console.WriteLine($"{tower.GetComponent<Piece>().m_name} at {at}: explored {radius - 1} m away: {inside}, " +
                      $"{radius + 1} m away: {outside}");
}
