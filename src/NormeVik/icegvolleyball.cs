using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Landfall.TABS;

namespace NormeVik
{
    public class icegvolleyball : MonoBehaviour
    {
        private DataHandler dadada;
        private RangeWeapon[] rangeweapons;
        private Unit unit_self;

        private void Awake()
        {
            dadada = transform.root.GetComponentInChildren<DataHandler>();
            unit_self = transform.root.GetComponent<Unit>();
            rangeweapons = unit_self?.GetComponentsInChildren<RangeWeapon>();

            // a listener added at runtime is not copied with the object: bind this copy's own
            UnityEvent turnon = GetComponent<ConditionalEvent>().events[0].turnOnEvent;
            turnon.RemoveListener(TriggerFromEvent);
            turnon.AddListener(TriggerFromEvent);
        }

        public void TriggerFromEvent()
        {
            Rigidbody target = nearestotorso(range);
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

            StartCoroutine(firvol(target));
        }

        private IEnumerator firvol(Rigidbody targetrig)
        {
            int shots = Mathf.Max(1, plugin.volleyarrowcount.Value);
            float stagger = Mathf.Max(0f, plugin.volleystagger.Value);

            for (int i = 0; i < shots; i++)
            {
                if (targetrig == null)
                {
                    yield break;
                }

                RangeWeapon weapon = rangeweapons[i % rangeweapons.Length];
                if (weapon != null && weapon.isActiveAndEnabled)
                {
                    Vector3 dir = (targetrig.position - weapon.transform.position).normalized;
                    weapon.Attack(weapon.transform.position, targetrig, dir, false);
                }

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

        private Rigidbody nearestotorso(float searchradius)
        {
            if (dadada == null || dadada.torso == null)
            {
                return null;
            }

            Vector3 origin = dadada.torso.position;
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

                DataHandler thing = candidate.GetComponentInChildren<DataHandler>();
                if (thing == null || thing.torso == null || thing.Dead)
                {
                    continue;
                }

                float distance = Vector3.Distance(origin, thing.torso.position);
                if (distance < bestdist)
                {
                    bestdist = distance;
                    best = thing.torso.GetComponent<Rigidbody>();
                }
            }

            return best;
        }

        public float range = 12f;
    }
}
