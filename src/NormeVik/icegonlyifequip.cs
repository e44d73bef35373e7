/*
 * Switches off the ability components and the ConditionalEvent on its object unless a Unit sits on
 * that object or on its root. It rechecks on Awake and on each OnEnable, so the registered
 * templates stay idle while copies placed on units run.
 */
using UnityEngine;
using Landfall.TABS;

namespace NormeVik
{
    public class icegonlyifequip : MonoBehaviour
    {
        private void Awake()
        {
            recheck();
        }

        private void OnEnable()
        {
            recheck();
        }

        private void recheck()
        {
            bool isbody = GetComponent<Unit>() != null || transform.root.GetComponent<Unit>() != null;

            MonoBehaviour[] all = GetComponents<MonoBehaviour>();
            for (int i = 0; i < all.Length; i++)
            {
                MonoBehaviour c = all[i];
                if (c is icegvolleyball || c is tpose || c is thiswassupposedtobeatpose)
                {
                    c.enabled = isbody;
                }
            }

            ConditionalEvent cond = GetComponent<ConditionalEvent>();
            if (cond != null)
            {
                cond.enabled = isbody;
            }
        }
    }
}
