/*
 * Sets up the mod on load: binds the config entries, applies every Harmony patch in the assembly,
 * adds the asset sweeper and starts ability registration. ucloadthing unloads unused assets and
 * forces a garbage collection after leaving editor-like scenes and on a repeating timer.
 * compatabpatch runs after each Unit.Awake and gives units without a UnitRig a minimal bone rig
 * and weapon handlers.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Landfall.TABS;

namespace NormeVik
{
    [BepInPlugin("lanretro.normevik", "VelbeTro Mod", "1.0.0")]
    public class plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake. The config entries below are static and read by the other classes, so they
        /// are valid only after this plugin has awoken.
        /// </summary>
        public static plugin instance;

        public static ConfigEntry<bool> ucfixenabled;
        public static ConfigEntry<float> ucsweephowoften;

        public static ConfigEntry<bool> basecompatenabled;

        public static ConfigEntry<int> volleyarrowcount;
        public static ConfigEntry<float> volleystagger;
        public static ConfigEntry<float> volleycooldown;
        public static ConfigEntry<float> volleyrange;

        private Harmony harmony;

        private void Awake()
        {
            instance = this;

            ucfixenabled = Config.Bind(
                "ucloadthing", "enabled", true,
                "make uc less laggy");

            ucsweephowoften = Config.Bind(
                "ucloadthing", "sweepintervalminutes", 15.0f,
                "when to asset sweep uc so it dont lag");

            basecompatenabled = Config.Bind(
                "BaseWeaponCompat", "enabled", true,
                "put hand bone thing into bases that are missing them so weapons can be equipped");

            volleyarrowcount = Config.Bind(
                "VelbeTroVolley", "arrowcount", 8,
                "how many shots the velbetro volley fires");
            volleystagger = Config.Bind(
                "VelbeTroVolley", "waitshot", 0.06f,
                "delay between each shot in the velbetro voll");
            volleycooldown = Config.Bind(
                "VelbeTroVolley", "cooldown", 5.0f,
                "ability cooldown (secs)");
            volleyrange = Config.Bind(
                "VelbeTroVolley", "range", 12.0f,
                "ability trigger rangee");

            harmony = new Harmony("lanretro.normevik");
            // PatchAll applies every class in this assembly that carries a HarmonyPatch attribute,
            // compatabpatch included.
            harmony.PatchAll(Assembly.GetExecutingAssembly());

            gameObject.AddComponent<ucloadthing>();
            // Registration waits inside the coroutine for the content database, since it may not
            // exist yet when the plugin wakes.
            StartCoroutine(abilityregistrar.registerwhenready());
        }
    }

    public class ucloadthing : MonoBehaviour
    {
        /// <summary>
        /// Seconds of unscaled time since the last timed sweep; a sweep triggered by a scene change
        /// does not reset it.
        /// </summary>
        private float sinceplaytimer = 0f;

        private void Awake()
        {
            SceneManager.activeSceneChanged += onscenechanged;
        }

        private void OnDestroy()
        {
            SceneManager.activeSceneChanged -= onscenechanged;
        }

        private void onscenechanged(Scene previous, Scene next)
        {
            if (!plugin.ucfixenabled.Value)
            {
                return;
            }

            // The previous scene's name is lowercased so matching ignores case; for example,
            // UnitCreator becomes unitcreator and triggers a sweep.
            string lower = previous.name == null ? string.Empty : previous.name.ToLowerInvariant();
            bool leftplay = lower.Contains("editor") || lower.Contains("workshop") || lower.Contains("unitcreator");
            if (leftplay)
            {
                StartCoroutine(sweepassets());
            }
        }

        private void Update()
        {
            if (!plugin.ucfixenabled.Value)
            {
                return;
            }

            sinceplaytimer += Time.unscaledDeltaTime;
            // The setting is in minutes, so the default 15 gives 900 seconds. The timer runs on
            // unscaled time, so slowing or pausing the game does not stop it. Zero or a negative
            // value turns timed sweeps off, but scene-change sweeps still run.
            float interval = plugin.ucsweephowoften.Value * 60.0f;

            if (interval <= 0.0f)
            {
                return;
            }
            if (sinceplaytimer < interval)
            {
                return;
            }

            sinceplaytimer = 0.0f;
            StartCoroutine(sweepassets());
        }

        private IEnumerator sweepassets()
        {
            // Yielding the unload operation resumes the coroutine only after unused assets are
            // unloaded, so GC.Collect runs afterwards.
            yield return Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }

    [HarmonyPatch(typeof(Unit), "Awake")]
    public class compatabpatch
    {
        /// <summary>
        /// Runs after Unit.Awake. It leaves a unit untouched if the unit already has a UnitRig
        /// anywhere below it, or if it lacks data or a main rig.
        /// </summary>
        private static void Postfix(Unit __instance)
        {
            if (!plugin.basecompatenabled.Value)
            {
                return;
            }
            if (__instance == null)
            {
                return;
            }
            if (__instance.GetComponentInChildren<UnitRig>() != null)
            {
                return;
            }

            if (__instance.data == null || __instance.data.mainRig == null)
            {
                return;
            }
            Transform mainrig = __instance.data.mainRig.transform;

            UnitRig newrig = __instance.gameObject.AddComponent<UnitRig>();

            // An existing Rigidbodies child is reused. Otherwise a new one is created and parented
            // with its local position kept, so it sits at the main rig's origin.
            Transform rigidbodies = mainrig.Find("Rigidbodies");
            if (rigidbodies == null)
            {
                rigidbodies = new GameObject("Rigidbodies").transform;
            }
            rigidbodies.SetParent(mainrig, false);
            rigidbodies.localPosition = Vector3.zero;

            // The bones form a chain of armature, hip, torso, neck and head. Legs and feet hang
            // from the hip, and the arm, shoulder, wrist and hand chains hang from the torso. Each
            // bone starts at its parent's origin.
            Transform armature = createbone("M_Armature", rigidbodies);
            newrig.m_waist = createbone("M_Hip", armature);
            newrig.m_torso = createbone("M_Torso", newrig.m_waist);
            newrig.m_neck = createbone("M_Neck", newrig.m_torso);
            newrig.m_head = createbone("M_Head", newrig.m_neck);

            newrig.m_legLeft = createbone("M_Leg_Left", newrig.m_waist);
            newrig.m_footLeft = createbone("M_Foot_Left", newrig.m_legLeft);
            newrig.m_legRight = createbone("M_Leg_Right", newrig.m_waist);
            newrig.m_footRight = createbone("M_Foot_Right", newrig.m_legRight);

            newrig.m_armLeft = createbone("M_Arm_Left", newrig.m_torso);
            newrig.m_shoulderLeft = createbone("M_Shoulder_Left", newrig.m_armLeft);
            newrig.m_wristLeft = createbone("M_Wrist_Left", newrig.m_shoulderLeft);
            Transform lefthand = createbone("M_Hand_Left", newrig.m_wristLeft);

            newrig.m_armRight = createbone("M_Arm_Right", newrig.m_torso);
            newrig.m_shoulderRight = createbone("M_Shoulder_Right", newrig.m_armRight);
            newrig.m_wristRight = createbone("M_Wrist_Right", newrig.m_shoulderRight);
            Transform righthand = createbone("M_Hand_Right", newrig.m_wristRight);

            // Hand marker components are added only where missing, since createbone may have
            // returned bones that already existed.
            if (lefthand.GetComponent<HandLeft>() == null)
            {
                lefthand.gameObject.AddComponent<HandLeft>();
            }
            if (righthand.GetComponent<HandRight>() == null)
            {
                righthand.gameObject.AddComponent<HandRight>();
            }

            ensureweaponcomponents(__instance);
        }

        /// <summary>
        /// Adds a WeaponHandler or a HoldingHandler to the data object only when none exists below
        /// the unit, and stores the new one in the unit's matching field.
        /// </summary>
        private static void ensureweaponcomponents(Unit unit)
        {
            WeaponHandler weaponhandler = unit.GetComponentInChildren<WeaponHandler>();
            if (weaponhandler == null)
            {
                weaponhandler = unit.data.gameObject.AddComponent<WeaponHandler>();
                unit.WeaponHandler = weaponhandler;
            }

            HoldingHandler holdinghandler = unit.GetComponentInChildren<HoldingHandler>();
            if (holdinghandler == null)
            {
                holdinghandler = unit.data.gameObject.AddComponent<HoldingHandler>();
                unit.holdingHandler = holdinghandler;
            }
        }

        /// <summary>
        /// Returns an existing direct child of that name instead of creating a duplicate, so a
        /// partly built hierarchy gets only its missing bones.
        /// </summary>
        private static Transform createbone(string bonename, Transform parent)
        {
            Transform existing = parent.Find(bonename);
            if (existing != null)
            {
                return existing;
            }

            GameObject go = new GameObject(bonename);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            return go.transform;
        }
    }
}
