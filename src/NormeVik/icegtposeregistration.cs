/*
 * Registers two pose abilities under local IDs 3 and 2, each holding a pose component and the
 * equip gate.
 */
using Landfall.TABS;
using UnityEngine;

namespace NormeVik
{
    public static class icegtposeregistration
    {
        public static void register()
        {
            GameObject tPoseObj = abilityregistrar.addability("T-Pose", 3);
            // Pose components are added disabled so their OnEnable does not lock rigidbodies on
            // the template; the gate enables them only under a Unit.
            tPoseObj.AddComponent<tpose>().enabled = false;
            tPoseObj.AddComponent<icegonlyifequip>();
            abilityregistrar.registerintodatabase(tPoseObj, new DatabaseID(738209400, 3));

            GameObject flyObj = abilityregistrar.addability("how velbetro be moving", 2);
            flyObj.AddComponent<thiswassupposedtobeatpose>().enabled = false;
            flyObj.AddComponent<icegonlyifequip>();
            abilityregistrar.registerintodatabase(flyObj, new DatabaseID(738209400, 2));
        }
    }
}
