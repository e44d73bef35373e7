// One test a job of ../shared/jobs.md, through plugin as BepInEx loads it and the moves as the game equips them,
// then the rules and error paths the jobs rest on. The engine stand-in is static: tests run one at a time.
using System;
using System.IO;
using System.Linq;
using DM;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using NormeVik;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a fresh instance for each test and calls Dispose after it. The constructor also
/// calls Dispose, so each test starts from an empty engine even if an earlier run left objects
/// behind.
/// </summary>
public class jobs : IDisposable
{
    public jobs()
    {
        Dispose();
    }

    public void Dispose()
    {
        // reset destroys every object, kept ones included, and clears coroutines, Time.time and
        // the sweep count.
        engine.reset();
        ContentDatabase.loaded = null;
    }

    /// <summary>
    /// The cfg text is on disk before the plugin component is added. Keys it leaves out take the
    /// values the first test expects as defaults: range 12, cooldown 5, interval 15, compat
    /// enabled.
    /// </summary>
    private static GameObject load(string cfg = "", bool database = true)
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/lanretro.normevik.cfg", cfg);
        GameObject manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        manager.AddComponent<plugin>();
        // With database false, ContentDatabase.Instance() stays null, which lets a test check what
        // happens before the game's database exists.
        ContentDatabase.loaded = database ? new ContentDatabase() : null;
        frames(1);
        return manager;
    }

    private static void frames(int count, float delta = 0.02f)
    {
        for (int i = 0; i < count; i++)
        {
            engine.step(delta);
        }
    }

    /// <summary>
    /// This gives null when the local id is not registered, so callers that chain GetComponent
    /// assume registration has happened.
    /// </summary>
    private static GameObject move(int id) => ContentDatabase.Instance().LandfallContentDatabase.GetCombatMove(new DatabaseID(738209400, id));

    /// <summary>
    /// The copy is parented under the unit root with its local position kept, and it is woken at
    /// once because the unit is active.
    /// </summary>
    private static GameObject equip(int id, Unit unit) => Object.Instantiate(move(id), unit.transform);

    /// <summary>
    /// Projectiles are found by the " projectile" suffix that RangeWeapon.Attack gives the objects
    /// it creates.
    /// </summary>
    private static Rigidbody[] shots() => Object.FindObjectsOfType<Rigidbody>().Where(r => r.gameObject.name.EndsWith(" projectile")).ToArray();

    [Fact]
    public void load_reads_the_cfg_patches_unit_awake_and_adds_the_sweeper()
    {
        // Only arrowcount, waitshot and the sweeper's switch are set here. Range, cooldown,
        // interval and the compat switch must come back as defaults, and the sweeper component is
        // still added with the sweeper switched off.
        GameObject manager = load("[VelbeTroVolley]\narrowcount = 3\nwaitshot = 0.5\n[ucloadthing]\nenabled = false\n");
        Assert.Equal((3, 0.5f, 12f, 5f), (plugin.volleyarrowcount.Value, plugin.volleystagger.Value, plugin.volleyrange.Value, plugin.volleycooldown.Value));
        Assert.False(plugin.ucfixenabled.Value);
        Assert.Equal(15f, plugin.ucsweephowoften.Value);
        Assert.True(plugin.basecompatenabled.Value);
        Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(Unit), "Awake")).Postfixes, p => p.PatchMethod.DeclaringType == typeof(compatabpatch));
        Assert.NotNull(manager.GetComponent<ucloadthing>());
    }

    [Fact]
    public void registration_waits_for_the_database_then_keeps_three_tagged_moves()
    {
        load(database: false);
        frames(5);
        Assert.Empty(Object.FindObjectsOfType<SpecialAbility>());
        ContentDatabase.loaded = new ContentDatabase();
        frames(1);
        // The scene change checks that registered moves survive, since FindObjectsOfType only sees
        // objects still alive and active.
        SceneManager.LoadScene("Battle");
        string[] names = { "VelbeTro Volley", "how velbetro be moving", "T-Pose" };
        for (int id = 1; id <= 3; id++)
        {
            SpecialAbility ability = move(id).GetComponent<SpecialAbility>();
            Assert.Equal((new DatabaseID(738209400, id), names[id - 1]), (ability.Entity.GUID, ability.Entity.Name));
            Assert.Equal("VelbeTro Abilities", ability.tags.Single().value);
            Assert.Contains(ability, Object.FindObjectsOfType<SpecialAbility>());
        }
    }

    [Fact]
    public void a_move_stays_inert_off_a_unit_and_wakes_on_one()
    {
        load();
        // Read on the registered originals, which sit on no unit, all three behaviours must report
        // disabled.
        Assert.False(move(1).GetComponent<icegvolleyball>().enabled || move(1).GetComponent<ConditionalEvent>().enabled || move(3).GetComponent<tpose>().enabled);
        GameObject equipped = equip(1, unitspawner.spawn("Archer", Vector3.zero, true, 1));
        Assert.True(equipped.GetComponent<icegvolleyball>().enabled && equipped.GetComponent<ConditionalEvent>().enabled);
    }

    [Fact]
    public void volley_fires_after_the_cooldown_at_the_nearest_unit_from_each_weapon_in_turn()
    {
        load("[VelbeTroVolley]\narrowcount = 3\n");
        Unit archer = unitspawner.spawn("Archer", Vector3.zero, true, 2);
        archer.Team = Team.Blue;
        unitspawner.spawn("Ally", new Vector3(0f, 0f, 2f), true, 0).Team = Team.Blue;
        unitspawner.spawn("Dead", new Vector3(0f, 0f, 3f), true, 0).data.Dead = true;
        unitspawner.spawn("Far", new Vector3(0f, 0f, 8f), true, 0);
        unitspawner.spawn("Near", new Vector3(4f, 0f, 0f), true, 0);
        equip(1, archer);
        // 240 frames is 4.8 s, short of the default 5 s cooldown; 20 more frames reach 5.2 s.
        frames(240);
        Assert.Empty(shots());
        frames(20);
        // Three arrows alternate between the two weapons. Positive x with near-zero z means they
        // head for Near on +x rather than Far on +z, past the Ally at 2 m and the Dead unit at 3
        // m.
        Assert.Equal(new[] { "Weapon1", "Weapon2", "Weapon1" }, shots().Select(s => s.gameObject.name.Split(' ')[0]));
        Assert.All(shots(), s => Assert.True(s.velocity.x > 0f && Math.Abs(s.velocity.z) < 0.01f));
    }

    [Fact]
    public void volley_fires_one_shot_when_arrowcount_is_zero()
    {
        // TriggerFromEvent is called directly, skipping the ConditionalEvent timer. The target is
        // Blue and the archer keeps the default Red team, so it counts as an enemy.
        load("[VelbeTroVolley]\narrowcount = 0\n");
        unitspawner.spawn("Target", new Vector3(4f, 0f, 0f), true, 0).Team = Team.Blue;
        equip(1, unitspawner.spawn("Archer", Vector3.zero, true, 2)).GetComponent<icegvolleyball>().TriggerFromEvent();
        frames(10);
        Assert.Single(shots());
    }

    [Fact]
    public void volley_fires_nothing_without_a_unit_in_range_or_a_range_weapon()
    {
        load();
        // Target stands 20 m out, beyond the expected default range of 12. The second archer has
        // zero range weapons, with Close only 2 m away, so each case alone must produce no shot.
        unitspawner.spawn("Target", new Vector3(20f, 0f, 0f), true, 0).Team = Team.Blue;
        equip(1, unitspawner.spawn("Archer", Vector3.zero, true, 2)).GetComponent<icegvolleyball>().TriggerFromEvent();
        unitspawner.spawn("Close", new Vector3(0f, 0f, 50f), true, 0).Team = Team.Blue;
        equip(1, unitspawner.spawn("Unarmed", new Vector3(0f, 0f, 52f), true, 0)).GetComponent<icegvolleyball>().TriggerFromEvent();
        frames(10);
        Assert.Empty(shots());
    }

    [Fact]
    public void tpose_freezes_every_rigidbody_and_releases_on_disable()
    {
        load();
        Unit unit = unitspawner.spawn("Posed", Vector3.zero, false, 0);
        tpose pose = equip(3, unit).GetComponent<tpose>();
        // The upward velocity is set before the frame so the check that every velocity reads zero
        // shows the pose cleared it.
        unit.data.mainRig.velocity = new Vector3(0f, 3f, 0f);
        frames(1);
        Assert.All(unit.data.allRigs.AllRigs, r => Assert.True(r.constraints == RigidbodyConstraints.FreezeAll && r.freezeRotation && r.velocity.magnitude == 0f));
        Assert.True(unit.GetComponent<SetGlobalJointSettings>().jointConstraints && unit.data.cantFallForSeconds >= 0.5f);
        // Disabling sends OnDisable synchronously, so the release is checked without running
        // another frame.
        pose.enabled = false;
        Assert.All(unit.data.allRigs.AllRigs, r => Assert.True(r.constraints == RigidbodyConstraints.None && !r.freezeRotation));
        Assert.False(unit.GetComponent<SetGlobalJointSettings>().jointConstraints);
    }

    [Fact]
    public void rotation_lock_freezes_rotation_and_releases_on_disable()
    {
        load();
        Unit unit = unitspawner.spawn("Mover", Vector3.zero, false, 0);
        thiswassupposedtobeatpose moving = equip(2, unit).GetComponent<thiswassupposedtobeatpose>();
        frames(1);
        // Unlike the pose, this move must lock rotation only, leaving constraints at None.
        Assert.All(unit.data.allRigs.AllRigs, r => Assert.True(r.freezeRotation && r.constraints == RigidbodyConstraints.None));
        Assert.True(unit.data.cantFallForSeconds >= 0.5f);
        moving.enabled = false;
        Assert.All(unit.data.allRigs.AllRigs, r => Assert.False(r.freezeRotation));
    }

    [Fact]
    public void compat_gives_a_bare_unit_bones_hands_and_handlers()
    {
        load();
        Unit unit = unitspawner.spawn("Bare", Vector3.zero, false, 0);
        UnitRig rig = unit.GetComponent<UnitRig>();
        // The test expects the added bones to hang three levels below the main rig, matching the
        // Rigidbodies → M_Armature → M_Hip chain built by hand in
        // compat_reuses_bones_that_already_stand.
        Assert.Equal(unit.data.mainRig.transform, rig.m_waist.parent.parent.parent);
        Assert.Equal("M_Hand_Left", unit.GetComponentInChildren<HandLeft>().transform.gameObject.name);
        Assert.Equal(rig.m_wristRight, unit.GetComponentInChildren<HandRight>().transform.parent);
        Assert.True(unit.WeaponHandler != null && unit.holdingHandler != null);
    }

    [Fact]
    public void compat_leaves_a_unit_alone_when_off_or_rigged()
    {
        load("[BaseWeaponCompat]\nenabled = false\n");
        Unit bare = unitspawner.spawn("Bare", Vector3.zero, false, 0);
        // Compat is switched back on before the rigged spawn, so the second case checks that an
        // existing UnitRig alone stops the additions.
        plugin.basecompatenabled.Value = true;
        Unit rigged = unitspawner.spawn("Rigged", Vector3.zero, true, 0);
        Assert.True(bare.GetComponent<UnitRig>() == null && rigged.GetComponentInChildren<HandLeft>() == null && rigged.WeaponHandler == null);
    }

    [Fact]
    public void compat_reuses_bones_that_already_stand()
    {
        load();
        // The chain Unit → Hip (main rig) → Rigidbodies → M_Armature → M_Hip is finished before
        // Unit is added. Unit's Awake and its postfixes then run inside AddComponent against that
        // hierarchy, and the existing M_Hip must be reused rather than a second armature built.
        GameObject root = new GameObject("Unit");
        DataHandler data = root.AddComponent<DataHandler>();
        data.mainRig = new GameObject("Hip").AddComponent<Rigidbody>();
        data.mainRig.transform.SetParent(root.transform, false);
        GameObject hip = new GameObject("M_Hip");
        hip.transform.SetParent(new GameObject("M_Armature").transform, false);
        hip.transform.parent.SetParent(new GameObject("Rigidbodies").transform, false);
        hip.transform.parent.parent.SetParent(data.mainRig.transform, false);
        Assert.Equal(hip.transform, root.AddComponent<Unit>().GetComponent<UnitRig>().m_waist);
        Assert.Single(data.mainRig.transform.GetComponentsInChildren<Transform>(), t => t.gameObject.name == "M_Armature");
    }

    [Fact]
    public void sweep_on_leaving_the_unit_creator_and_each_interval()
    {
        load();
        SceneManager.LoadScene("UnitCreator");
        SceneManager.LoadScene("Battle");
        frames(1);
        Assert.Equal(1, Resources.sweeps);
        // Fifteen 60-second frames make 15 minutes, the default interval, which is enough for
        // exactly one more sweep.
        frames(15, 60f);
        Assert.Equal(2, Resources.sweeps);
    }

    /// <summary>
    /// Each case must cause no sweep: leaving Battle with default settings and no time passed,
    /// leaving UnitCreator with the sweeper off for 20 minutes, and an interval of zero over 20
    /// minutes.
    /// </summary>
    [Theory]
    [InlineData("", "Battle", 0)]
    [InlineData("[ucloadthing]\nenabled = false\n", "UnitCreator", 20)]
    [InlineData("[ucloadthing]\nsweepintervalminutes = 0\n", "Battle", 20)]
    public void sweep_skips_other_scenes_an_off_setting_and_a_zero_interval(string cfg, string scene, int minutes)
    {
        load(cfg);
        SceneManager.LoadScene(scene);
        SceneManager.LoadScene("Menu");
        frames(minutes, 60f);
        Assert.Equal(0, Resources.sweeps);
    }
}
