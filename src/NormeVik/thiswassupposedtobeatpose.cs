/*
 * Freezes the rotation of every rigidbody on its unit while enabled and releases it when disabled,
 * keeping the unit from falling over meanwhile. Positions stay free, so the body can still move.
 */
using UnityEngine;
using Landfall.TABS;

namespace NormeVik
{
    public class thiswassupposedtobeatpose : MonoBehaviour
    {
        private DataHandler data;
        private Rigidbody[] lockedrigs;

        private void Awake()
        {
            data = transform.root.GetComponentInChildren<DataHandler>();
        }

        private void OnEnable()
        {
            lockhimup();
        }

        private void OnDisable()
        {
            letloose();
        }

        /// <summary>
        /// If data was missing at Awake, it is looked up again and that step is skipped; locking is
        /// retried until the rigs exist. Raising cantFallForSeconds to at least 0.5 each physics
        /// step keeps that window from running out while the component is enabled.
        /// </summary>
        private void FixedUpdate()
        {
            if (data == null)
            {
                data = transform.root.GetComponentInChildren<DataHandler>();
                return;
            }

            if (lockedrigs == null)
            {
                lockhimup();
            }

            data.cantFallForSeconds = Mathf.Max(data.cantFallForSeconds, 0.5f);
        }

        private void lockhimup()
        {
            if (data == null || data.allRigs == null || data.allRigs.AllRigs == null)
            {
                return;
            }

            // This holds the same array the data handler owns, not a copy.
            lockedrigs = data.allRigs.AllRigs;

            for (int i = 0; i < lockedrigs.Length; i++)
            {
                if (lockedrigs[i] == null)
                {
                    continue;
                }
                lockedrigs[i].freezeRotation = true;
                lockedrigs[i].angularVelocity = Vector3.zero;
            }
        }

        private void letloose()
        {
            if (lockedrigs == null)
            {
                return;
            }

            for (int i = 0; i < lockedrigs.Length; i++)
            {
                if (lockedrigs[i] != null)
                {
                    lockedrigs[i].freezeRotation = false;
                }
            }

            lockedrigs = null;
        }
    }
}
