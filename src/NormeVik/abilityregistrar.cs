/*
 * Builds hidden ability template objects and adds them to the game's content database.
 * registerwhenready waits for the database and then runs the registration classes. Each of those
 * calls addability to get an inactive, persistent object carrying a SpecialAbility and an entity
 * ID, may call addcooldownevent, and finally calls registerintodatabase, which stores the object
 * under its ID and activates it. The reflection helpers read and write private fields of game
 * types.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using DM;

namespace NormeVik
{
    public static class abilityregistrar
    {
        /// <summary>
        /// Polls once per frame until the content database singleton exists, because registration
        /// reads its private dictionaries.
        /// </summary>
        public static IEnumerator registerwhenready()
        {
            while (ContentDatabase.Instance() == null)
            {
                yield return null;
            }

            icegvolleyreg.register();
            icegtposeregistration.register();
        }

        /// <summary>
        /// The object stays inactive so that no component Awake runs while components are still
        /// being added; registerintodatabase activates it later. localid must match the ID later
        /// passed to registerintodatabase.
        /// </summary>
        public static GameObject addability(string name, int localid)
        {
            GameObject obj = new GameObject(name);
            obj.SetActive(false);
            Object.DontDestroyOnLoad(obj);
            obj.hideFlags = HideFlags.DontSave;

            obj.AddComponent<SpecialAbility>();

            CharacterItem characteritem = obj.GetComponent<CharacterItem>();
            if (characteritem != null)
            {
                characteritem.tags = new List<CharacterItem.Tag>
                {
                    new CharacterItem.Tag(CharacterItem.TagType.Attribute, "VelbeTro Abilities")
                };
            }

            DatabaseEntity databaseentity = new DatabaseEntity(Landfall.TABS.Workshop.WorkshopContentType.Body)
            {
                GUID = new DatabaseID(738209400, localid),
                Name = name
            };
            // If no m_entity field is found anywhere in the type hierarchy, the write is skipped
            // silently.
            setprivatefield(obj.GetComponent<SpecialAbility>(), "m_entity", databaseentity);

            return obj;
        }

        /// <summary>
        /// The turn-on listener is gated by a timer of cooldown seconds and an enemy distance of
        /// range; with the volley defaults those are 5 seconds and 12 units.
        /// </summary>
        public static void addcooldownevent(GameObject obj, float cooldown, float range, UnityAction listener)
        {
            ConditionalEvent conditional = obj.AddComponent<ConditionalEvent>();
            conditional.enabled = false;

            ConditionalEventInstance instance = new ConditionalEventInstance();
            instance.delay = 0f;
            instance.turnOnEvent = new UnityEvent();
            instance.turnOffEvent = new UnityEvent();
            instance.continuousEvent = new UnityEvent();

            instance.conditions = new EventCondition[]
            {
                new EventCondition
                {
                    conditionType = EventCondition.ConditionType.Timer,
                    startOnCD = true,
                    alwaysResetCounter = true,
                    value = cooldown,
                    counter = cooldown
                },
                new EventCondition
                {
                    conditionType = EventCondition.ConditionType.Range,
                    whichRange = EventCondition.WhichRange.Enemy,
                    valueType = EventCondition.ValueType.Distance,
                    value = range,
                    startOnCD = true
                }
            };

            instance.turnOnEvent.AddListener(listener);

            conditional.events = new ConditionalEventInstance[] { instance };
        }

        public static void registerintodatabase(GameObject obj, DatabaseID guid)
        {
            LandfallContentDatabase db = ContentDatabase.Instance().LandfallContentDatabase;

            // A missing field yields null, and that dictionary is then skipped. Indexer assignment
            // replaces any object already stored under the same ID.
            Dictionary<DatabaseID, Object> nonstreamable = getprivatefield<Dictionary<DatabaseID, Object>>(
                ContentDatabase.Instance().AssetLoader, "m_nonStreamableAssets");
            Dictionary<DatabaseID, GameObject> combatmoves = getprivatefield<Dictionary<DatabaseID, GameObject>>(
                db, "m_combatMoves");

            if (nonstreamable != null)
            {
                nonstreamable[guid] = obj;
            }
            if (combatmoves != null)
            {
                combatmoves[guid] = obj;
            }

            try
            {
                // Activation runs Awake on the attached components; a NullReferenceException
                // raised there is swallowed so the stored entries remain.
                obj.SetActive(true);
            }
            catch (System.NullReferenceException)
            {
            }
        }

        public static void setprivatefield(object obj, string fieldname, object value)
        {
            FieldInfo field = findfield(obj.GetType(), fieldname);
            if (field != null)
            {
                field.SetValue(obj, value);
            }
        }

        /// <summary>
        /// Returns default(T) when no field matches; a value that is not a T makes the cast throw.
        /// </summary>
        public static T getprivatefield<T>(object obj, string fieldname)
        {
            FieldInfo field = findfield(obj.GetType(), fieldname);
            if (field == null)
            {
                return default(T);
            }
            return (T)field.GetValue(obj);
        }

        /// <summary>
        /// Type.GetField does not return private fields declared on base classes, so the search
        /// climbs BaseType until it finds the name or runs out of types and returns null.
        /// </summary>
        private static FieldInfo findfield(System.Type t, string fieldname)
        {
            while (t != null)
            {
                FieldInfo field = t.GetField(fieldname, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field;
                }
                t = t.BaseType;
            }
            return null;
        }
    }
}
