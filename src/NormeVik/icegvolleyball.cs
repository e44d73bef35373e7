/*
 * Fires a staggered volley of ranged attacks at the nearest living enemy torso. The
 * ConditionalEvent's turn-on event calls TriggerFromEvent, which picks a target with nearesttorso,
 * refreshes the cached weapons if needed and starts firevolley. Awake caches the unit, its data
 * and its weapons from the root.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Landfall.TABS;

namespace NormeVik
{
    public class icegvolleyball : MonoBehaviour
    {
        private DataHandler data;
        private RangeWeapon[] rangeweapons;
        private Unit unit_self;

        private void Awake()
        {
            data = transform.root.GetComponentInChildren<DataHandler>();
            unit_self = transform.root.GetComponent<Unit>();
            rangeweapons = unit_self?.GetComponentsInChildren<RangeWeapon>();

            // a listener added at runtime is not copied with the object: bind this copy's own
            UnityEvent turnon = GetComponent<ConditionalEvent>().events[0].turnOnEvent;
            turnon.RemoveListener(TriggerFromEvent);
            turnon.AddListener(TriggerFromEvent);
        }

        /// <summary>
        /// Returns without firing when no target lies in range or the unit has no RangeWeapon. The
        /// weapon list is looked up again here in case the weapons were absent when Awake ran.
        /// </summary>
        public void TriggerFromEvent()
        {
            Rigidbody target = nearesttorso(range);
            if (target == null)
            {
                return;
            }

            if (rangeweapons == null || rangeweapons.Length == 0)
            {
                if (unit_self != null)
                {
                    rangeweapons = unit_self.GetComponentsInChildren<RangeWeapon>();
                }
            }

            if (rangeweapons == null || rangeweapons.Length == 0)
            {
                return;
            }

            StartCoroutine(firevolley(target));
        }

        private IEnumerator firevolley(Rigidbody targetrig)
        {
            // Config values are clamped so that at least one shot fires and the delay is never
            // negative.
            int shots = Mathf.Max(1, plugin.volleyarrowcount.Value);
            float stagger = Mathf.Max(0f, plugin.volleystagger.Value);

            for (int i = 0; i < shots; i++)
            {
                if (targetrig == null)
                {
                    yield break;
                }

                // Weapons are used in turn: with 8 shots and 2 weapons, weapon 0 fires shots 0, 2,
                // 4 and 6. An inactive or destroyed weapon still uses up its turn and its wait.
                RangeWeapon weapon = rangeweapons[i % rangeweapons.Length];
                if (weapon != null && weapon.isActiveAndEnabled)
                {
                    Vector3 dir = (targetrig.position - weapon.transform.position).normalized;
                    weapon.Attack(weapon.transform.position, targetrig, dir, false);
                }

                // With the default 0.06-second stagger, 8 shots span 7 waits, about 0.42 seconds;
                // a stagger of zero fires one shot per frame.
                if (stagger > 0f)
                {
                    yield return new WaitForSeconds(stagger);
                }
                else
                {
                    yield return null;
                }
            }
        }

        private Rigidbody nearesttorso(float searchradius)
        {
            if (data == null || data.torso == null)
            {
                return null;
            }

            Vector3 origin = data.torso.position;
            // The sphere is centred on this unit's own torso. Distances are then measured torso to
            // torso, so a unit with any collider inside the radius counts even if its torso lies
            // farther out.
            Collider[] colliders = Physics.OverlapSphere(origin, searchradius);

            Rigidbody best = null;
            float bestdist = float.MaxValue;

            for (int i = 0; i < colliders.Length; i++)
            {
                Unit candidate = colliders[i].GetComponentInParent<Unit>();
                if (candidate == null || candidate == unit_self || candidate.Team == unit_self?.Team)
                {
                    continue;
                }

                DataHandler candidatedata = candidate.GetComponentInChildren<DataHandler>();
                if (candidatedata == null || candidatedata.torso == null || candidatedata.Dead)
                {
                    continue;
                }

                float distance = Vector3.Distance(origin, candidatedata.torso.position);
                if (distance < bestdist)
                {
                    bestdist = distance;
                    best = candidatedata.torso.GetComponent<Rigidbody>();
                }
            }

            return best;
        }

        /// <summary>
        /// Registration overwrites this default with the configured range.
        /// </summary>
        public float range = 12f;
    }
}
