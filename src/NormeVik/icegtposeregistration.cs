using Landfall.TABS;
using UnityEngine;

namespace NormeVik
{
    public static class icegtposeregistration
    {
        public static void register()
        {
            GameObject tPoseObj = abilityregistrar.addability("T-Pose", 3);
            hetpose worker = tPoseObj.AddComponent<hetpose>();
            worker.enabled = false;
            tPoseObj.AddComponent<icegonlyifequip>();
            DatabaseID guidTPose = new DatabaseID(738209400, 3);
            abilityregistrar.registerintodatabase(tPoseObj, guidTPose);

            GameObject flyObj = abilityregistrar.addability("how velbetro be moving", 2);
            thiswassupposedtobeatpose worker2 = flyObj.AddComponent<thiswassupposedtobeatpose>();
            worker2.enabled = false;
            flyObj.AddComponent<icegonlyifequip>();
            DatabaseID guidFly = new DatabaseID(738209400, 2);
            abilityregistrar.registerintodatabase(flyObj, guidFly);
        }
    }
}
