// The host's part: BepInEx's chainloader loads the plugin, then the game plays each job through the stand-ins in
// stubs/. Each line printed is read from the objects themselves.
using System;
using System.Collections.Generic;
using System.Linq;
using DM;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using NormeVik;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// Seconds per simulated frame: frames(n) advances Time.time by n × 0.02 through engine.step, so
// the 300-frame loop below covers 6 seconds.
const float delta = 0.02f;

// The manager's root is marked kept before the plugin is added, so the plugin survives every
// LoadScene below, which destroys each object whose root is not kept.
GameObject manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<plugin>();
Console.WriteLine($"J1 settings: ucloadthing.enabled={plugin.ucfixenabled.Value} sweepintervalminutes={plugin.ucsweephowoften.Value} "
    + $"BaseWeaponCompat.enabled={plugin.basecompatenabled.Value} arrowcount={plugin.volleyarrowcount.Value} "
    + $"waitshot={plugin.volleystagger.Value} cooldown={plugin.volleycooldown.Value} range={plugin.volleyrange.Value}");
// GetPatchInfo reports what Harmony has attached to Unit.Awake, and the line prints the declaring
// type of each postfix.
var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(Unit), "Awake"));
Console.WriteLine($"J1 Unit.Awake postfixes: {string.Join(", ", patches.Postfixes.Select(p => p.PatchMethod.DeclaringType.Name))}; "
    + $"ucloadthing on the manager: {manager.GetComponent<ucloadthing>() != null}");

// ContentDatabase.loaded is still null for these five frames, so the count shows what exists
// before any database is available.
frames(5);
Console.WriteLine($"J2 after 5 frames without a database: {Object.FindObjectsOfType<SpecialAbility>().Length} abilities registered");
ContentDatabase.loaded = new ContentDatabase();
frames(1);
// Combat moves are keyed by mod id 738209400 and a local id; GetCombatMove uses GetValueOrDefault,
// so an unregistered id gives null, and the GetComponent call below would then throw.
GameObject move(int id) => ContentDatabase.Instance().LandfallContentDatabase.GetCombatMove(new DatabaseID(738209400, id));
for (int id = 1; id <= 3; id++)
{
    SpecialAbility ability = move(id).GetComponent<SpecialAbility>();
    Console.WriteLine($"J2 combat move {ability.Entity.GUID}: \"{ability.Entity.Name}\" tags [{string.Join(", ", ability.tags.Select(t => t.value))}]");
    // The move here is the registered original with no unit above it, so this shows each
    // Behaviour's enabled flag in that state.
    Console.WriteLine($"J3   off a unit: {string.Join(", ", ability.GetComponents<Behaviour>().Select(b => b.GetType().Name + (b.enabled ? " on" : " off")))}");
}

// LoadScene destroys every object whose root was not kept, so this count shows which registered
// abilities outlive a scene change.
SceneManager.LoadScene("Battle");
Console.WriteLine($"J2 after loading Battle: {Object.FindObjectsOfType<SpecialAbility>().Length} abilities kept");
// The arguments are name, position, whether to add a UnitRig, and how many range weapons to hang
// under the torso; Bare gets no UnitRig, Rigged gets one.
Unit bare = unitspawner.spawn("Bare", new Vector3(-100f, 0f, 0f), false, 0);
Unit rigged = unitspawner.spawn("Rigged", new Vector3(0f, 0f, -100f), true, 0);
foreach (Unit unit in new[] { bare, rigged })
{
    Console.WriteLine($"J7 {unit.gameObject.name}: bones [{string.Join(" ", unit.GetComponentsInChildren<Transform>().Select(t => t.gameObject.name).Where(n => n.StartsWith("M_")))}] "
        + $"HandLeft on {unit.GetComponentInChildren<HandLeft>()?.gameObject.name ?? "-"}, HandRight on {unit.GetComponentInChildren<HandRight>()?.gameObject.name ?? "-"}, "
        + $"WeaponHandler {unit.WeaponHandler != null}, HoldingHandler {unit.holdingHandler != null}");
}

// Two weapons sit under the torso at local x −0.5 (Weapon1) and +0.5 (Weapon2); Team is set after
// spawning because Unit.Team defaults to Red.
Unit archer = unitspawner.spawn("Archer", Vector3.zero, true, 2);
archer.Team = Team.Blue;
unitspawner.spawn("Near", new Vector3(4f, 0f, 0f), true, 0);
unitspawner.spawn("Far", new Vector3(0f, 0f, 10f), true, 0);
unitspawner.spawn("Ally", new Vector3(-2f, 0f, 2f), true, 0).Team = Team.Blue;
unitspawner.spawn("Dead", new Vector3(2f, 0f, -2f), true, 0).data.Dead = true;
// The 20 m filter leaves out Bare and Rigged, whose roots stand 100 m from the origin; Ally and
// Dead are both about 2.8 m away, sqrt(2² + 2²).
Console.WriteLine($"J4 around the Blue Archer: {string.Join(", ", Object.FindObjectsOfType<Unit>().Where(u => u != archer && u.transform.position.magnitude < 20f)
    .Select(u => $"{u.gameObject.name} {u.Team}{(u.data.Dead ? " dead" : "")} {u.transform.position.magnitude:0.0}m"))}");
Object.Instantiate(move(1), archer.transform);
// HashSet.Add returns false for a projectile already printed, so each shot is reported once, on
// the first frame it exists.
var seen = new HashSet<Rigidbody>();
for (int i = 0; i < 300; i++)
{
    frames(1);
    foreach (Rigidbody shot in Object.FindObjectsOfType<Rigidbody>().Where(r => r.gameObject.name.EndsWith(" projectile") && seen.Add(r)))
    {
        // This picks the unit whose direction from the shot to its torso best matches the shot's
        // direction of travel: aligned unit vectors give 0 and opposite ones give 2. Dead and
        // allied units are candidates too.
        Unit towards = Object.FindObjectsOfType<Unit>().Where(u => u != archer).OrderBy(u => Vector3.Distance((u.data.torso.position - shot.position).normalized, shot.velocity.normalized)).First();
        Console.WriteLine($"J4 {Time.time:0.00}s {shot.gameObject.name} towards {towards.gameObject.name}");
    }
}

// Reloading clears the archer scene's units and projectiles, so only the two units below are
// present.
SceneManager.LoadScene("Battle");
Unit posed = unitspawner.spawn("Posed", new Vector3(0f, 0f, 50f), false, 0);
Unit mover = unitspawner.spawn("Mover", new Vector3(0f, 0f, -50f), false, 0);
Object.Instantiate(move(3), posed.transform);
Object.Instantiate(move(2), mover.transform);
// Each unit's main rig is given an upward velocity of 3 before three frames run. No physics moves
// bodies here, so a velocity that reads zero afterwards was cleared by a component.
void show(string when)
{
    foreach (Unit unit in new[] { posed, mover })
    {
        unit.data.mainRig.velocity = new Vector3(0f, 3f, 0f);
        frames(3);
        Console.WriteLine($"{(unit == posed ? "J5" : "J6")} {unit.gameObject.name} {when}: "
            + string.Join(" ", unit.data.allRigs.AllRigs.Select(r => $"{r.gameObject.name}={r.constraints}/freezeRotation {r.freezeRotation}/velocity {r.velocity}"))
            + $" joints {unit.GetComponent<SetGlobalJointSettings>().jointConstraints} cantFallForSeconds {unit.data.cantFallForSeconds}");
    }
}
show("equipped");
// Setting enabled to false on an awake, active Behaviour sends OnDisable at once, so the second
// show call sees the state after release.
posed.GetComponentInChildren<tpose>().enabled = false;
mover.GetComponentInChildren<thiswassupposedtobeatpose>().enabled = false;
show("disabled");

// Resources.sweeps counts calls to Resources.UnloadUnusedAssets.
Console.WriteLine($"J8 sweeps before UnitCreator: {Resources.sweeps}");
SceneManager.LoadScene("UnitCreator");
SceneManager.LoadScene("Battle");
frames(1);
Console.WriteLine($"J8 after leaving UnitCreator: {Resources.sweeps}");
// The loop uses <=, so it runs minutes × 60 + 1 one-second steps; 15 minutes gives 901 steps.
for (int i = 0; i <= plugin.ucsweephowoften.Value * 60f; i++)
{
    engine.step(1f);
}
Console.WriteLine($"J8 after {plugin.ucsweephowoften.Value} minutes of play: {Resources.sweeps}");

// A local function in top-level code can be called above its declaration, as frames is from the
// start.
void frames(int count)
{
    for (int i = 0; i < count; i++)
    {
        engine.step(delta);
    }
}
