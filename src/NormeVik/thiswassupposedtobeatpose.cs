using UnityEngine;
using Landfall.TABS;

namespace NormeVik
{
    public class thiswassupposedtobeatpose : MonoBehaviour
    {
        private DataHandler dadada;
        private Rigidbody[] lockedrigs;

        private void Awake()
        {
            dadada = transform.root.GetComponentInChildren<DataHandler>();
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
            if (dadada == null)
            {
                dadada = transform.root.GetComponentInChildren<DataHandler>();
                return;
            }

            if (lockedrigs == null)
            {
                lockhimup();
            }

            dadada.cantFallForSeconds = Mathf.Max(dadada.cantFallForSeconds, 0.5f);
        }

        private void lockhimup()
        {
            if (dadada == null || dadada.allRigs == null || dadada.allRigs.AllRigs == null)
            {
                return;
            }

            lockedrigs = dadada.allRigs.AllRigs;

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
