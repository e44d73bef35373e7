// Stand-in for the game Totally Accurate Battle Simulator (Landfall.TABS, Landfall.TABS.UnitEditor,
// Landfall.TABS.Workshop, DM): its content database, units, abilities and range weapons, plus unitspawner, the
// host's way of building a unit as the game does from a blueprint.
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS.Workshop;
using UnityEngine;
using UnityEngine.Events;

namespace Landfall.TABS.Workshop
{
    public enum WorkshopContentType { Body }
}

namespace DM
{
    using Landfall.TABS;

    public class ContentDatabase
    {
        public static ContentDatabase loaded;

        public static ContentDatabase Instance() => loaded;

        public LandfallContentDatabase LandfallContentDatabase { get; } = new LandfallContentDatabase();

        public AssetLoader AssetLoader { get; } = new AssetLoader();
    }

    public class LandfallContentDatabase
    {
        private Dictionary<DatabaseID, GameObject> m_combatMoves = new Dictionary<DatabaseID, GameObject>();

        public GameObject GetCombatMove(DatabaseID id) => m_combatMoves.GetValueOrDefault(id);
    }

    public class AssetLoader
    {
        private Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = new Dictionary<DatabaseID, UnityEngine.Object>();
    }
}

namespace Landfall.TABS.UnitEditor
{
    public class CharacterItem : MonoBehaviour
    {
        public List<Tag> tags = new List<Tag>();

        public enum TagType { Attribute }

        [Serializable]
        public class Tag
        {
            public TagType tagType;
            public string value;

            public Tag(TagType tagType, string value)
            {
                this.tagType = tagType;
                this.value = value;
            }
        }
    }

    public class SpecialAbility : CharacterItem
    {
        private DatabaseEntity m_entity = null;

        public DatabaseEntity Entity => m_entity;
    }
}

namespace Landfall.TABS
{
    public record struct DatabaseID(int modID, int localID);

    public enum Team { Red, Blue }

    [Serializable]
    public class DatabaseEntity
    {
        public DatabaseID GUID;
        public string Name;

        public DatabaseEntity(WorkshopContentType contentType)
        {
        }
    }

    [Serializable]
    public class EventCondition
    {
        public enum ConditionType { Timer, Range }

        public enum WhichRange { Enemy }

        public enum ValueType { Distance }

        public ConditionType conditionType;
        public WhichRange whichRange;
        public ValueType valueType;
        public bool startOnCD;
        public bool alwaysResetCounter;
        public float value;
        public float counter;
    }

    [Serializable]
    public class ConditionalEventInstance
    {
        public float delay;
        public UnityEvent turnOnEvent;
        public UnityEvent turnOffEvent;
        public UnityEvent continuousEvent;
        public EventCondition[] conditions;
    }

    public class ConditionalEvent : MonoBehaviour
    {
        public ConditionalEventInstance[] events;

        private void Update()
        {
            Transform torso = transform.root.GetComponentInChildren<DataHandler>()?.torso;
            foreach (ConditionalEventInstance instance in events)
            {
                bool all = true;
                foreach (EventCondition condition in instance.conditions)
                {
                    if (condition.conditionType == EventCondition.ConditionType.Timer)
                    {
                        condition.counter -= Time.deltaTime;
                        all &= condition.counter <= 0f;
                    }
                    else
                    {
                        all &= torso != null && FindObjectsOfType<DataHandler>().Any(other => other.torso != null
                            && !other.Dead && other.GetComponent<Unit>()?.Team != transform.root.GetComponent<Unit>()?.Team
                            && Vector3.Distance(other.torso.position, torso.position) <= condition.value);
                    }
                }
                if (all)
                {
                    instance.turnOnEvent.Invoke();
                    foreach (EventCondition timer in instance.conditions.Where(c => c.conditionType == EventCondition.ConditionType.Timer))
                    {
                        timer.counter = timer.value;
                    }
                }
            }
        }
    }

    public class RigidbodyHolder
    {
        public Rigidbody[] AllRigs;
    }

    public class DataHandler : MonoBehaviour
    {
        public float cantFallForSeconds;
        public bool Dead;
        public RigidbodyHolder allRigs;
        public Transform torso;
        public Rigidbody mainRig;
    }

    public class Unit : MonoBehaviour
    {
        public Team Team;
        public DataHandler data;
        public WeaponHandler WeaponHandler;
        public HoldingHandler holdingHandler;

        private void Awake()
        {
            data = GetComponentInChildren<DataHandler>();
            WeaponHandler = GetComponentInChildren<WeaponHandler>();
            holdingHandler = GetComponentInChildren<HoldingHandler>();
        }
    }

    public class SetGlobalJointSettings : MonoBehaviour
    {
        public bool jointConstraints;

        public void SetJointConstraints(bool value) => jointConstraints = value;
    }

    public class UnitRig : MonoBehaviour
    {
        public Transform m_waist, m_torso, m_neck, m_head;
        public Transform m_legLeft, m_footLeft, m_legRight, m_footRight;
        public Transform m_armLeft, m_shoulderLeft, m_wristLeft, m_armRight, m_shoulderRight, m_wristRight;
    }

    public class HandLeft : MonoBehaviour
    {
    }

    public class HandRight : MonoBehaviour
    {
    }

    public class WeaponHandler : MonoBehaviour
    {
    }

    public class HoldingHandler : MonoBehaviour
    {
    }

    public class RangeWeapon : MonoBehaviour
    {
        public void Attack(Vector3 spawnPosition, Rigidbody target, Vector3 direction, bool isSpell)
        {
            GameObject projectile = new GameObject(gameObject.name + " projectile");
            projectile.transform.position = spawnPosition;
            projectile.AddComponent<Rigidbody>().velocity = direction * 40f;
        }
    }

    public static class unitspawner
    {
        public static Unit spawn(string name, Vector3 position, bool unitrig, int rangeweapons)
        {
            GameObject root = new GameObject(name);
            root.transform.position = position;
            root.AddComponent<SetGlobalJointSettings>();
            DataHandler data = root.AddComponent<DataHandler>();
            Rigidbody hip = part("Hip", root.transform, 1f);
            Rigidbody torso = part("Torso", hip.transform, 0.5f);
            Rigidbody head = part("Head", torso.transform, 0.5f);
            data.mainRig = hip;
            data.torso = torso.transform;
            data.allRigs = new RigidbodyHolder { AllRigs = new[] { hip, torso, head } };
            for (int i = 0; i < rangeweapons; i++)
            {
                GameObject weapon = new GameObject("Weapon" + (i + 1));
                weapon.transform.SetParent(torso.transform, false);
                weapon.transform.localPosition = new Vector3(i % 2 == 0 ? -0.5f : 0.5f, 0f, 0f);
                weapon.AddComponent<RangeWeapon>();
            }
            if (unitrig)
            {
                root.AddComponent<UnitRig>();
            }
            return root.AddComponent<Unit>();
        }

        private static Rigidbody part(string name, Transform parent, float height)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, height, 0f);
            go.AddComponent<Collider>();
            return go.AddComponent<Rigidbody>();
        }
    }
}
