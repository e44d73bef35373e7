/*
 * Holds its unit rigid while enabled. Every rigidbody gets all constraints frozen, the joints are
 * constrained through SetGlobalJointSettings, and each physics step clears any velocity. Disabling
 * undoes the constraints and the joint setting.
 */
using UnityEngine;
using Landfall.TABS;

namespace NormeVik
{
    public class tpose : MonoBehaviour
    {
        private DataHandler data;
        private Rigidbody[] lockedrigs;
        private SetGlobalJointSettings jointSettings;

        private void Awake()
        {
            data = transform.root.GetComponentInChildren<DataHandler>();
            Unit unit = transform.root.GetComponent<Unit>();
            if (unit != null)
            {
                // The joint settings component is looked up on the root Unit; without one, only
                // the rigidbody constraints are applied.
                jointSettings = unit.GetComponent<SetGlobalJointSettings>();
            }
        }

        private void OnEnable()
        {
            lockhimup();
        }

        private void OnDisable()
        {
            letloose();
        }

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

            // Velocities are zeroed every step on top of the constraints, and cantFallForSeconds
            // is held at no less than 0.5.
            data.cantFallForSeconds = Mathf.Max(data.cantFallForSeconds, 0.5f);

            for (int i = 0; i < lockedrigs.Length; i++)
            {
                if (lockedrigs[i] == null)
                {
                    continue;
                }
                lockedrigs[i].velocity *= 0f;
                lockedrigs[i].angularVelocity *= 0f;
            }
        }

        private void lockhimup()
        {
            if (data == null || data.allRigs == null || data.allRigs.AllRigs == null)
            {
                return;
            }

            // lockedrigs shares the data handler's array, so the release walks the same
            // rigidbodies that were locked.
            lockedrigs = data.allRigs.AllRigs;

            if (jointSettings != null)
            {
                jointSettings.SetJointConstraints(true);
            }

            for (int i = 0; i < lockedrigs.Length; i++)
            {
                if (lockedrigs[i] == null)
                {
                    continue;
                }

                lockedrigs[i].freezeRotation = true;
                // FreezeAll pins position and rotation on all axes.
                lockedrigs[i].constraints = RigidbodyConstraints.FreezeAll;
                lockedrigs[i].angularVelocity = Vector3.zero;
                lockedrigs[i].velocity = Vector3.zero;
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
                    // Constraints are set to None rather than back to their earlier values, so any
                    // constraint a rigidbody had before locking is cleared as well.
                    lockedrigs[i].constraints = RigidbodyConstraints.None;
                }
            }

            if (jointSettings != null)
            {
                jointSettings.SetJointConstraints(false);
            }

            lockedrigs = null;
        }
    }
}
