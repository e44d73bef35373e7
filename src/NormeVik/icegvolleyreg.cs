/*
 * Registers the volley ability under local ID 1, with its cooldown event and equip gate.
 */
using Landfall.TABS;
using UnityEngine;

namespace NormeVik
{
    public static class icegvolleyreg
    {
        public static void register()
        {
            GameObject abilityobj = abilityregistrar.addability("VelbeTro Volley", 1);

            icegvolleyball vol = abilityobj.AddComponent<icegvolleyball>();
            vol.range = plugin.volleyrange.Value;
            vol.enabled = false;

            // The ConditionalEvent must exist before registerintodatabase activates the object,
            // because the volley's Awake reads its first event.
            abilityregistrar.addcooldownevent(
                abilityobj,
                plugin.volleycooldown.Value,
                plugin.volleyrange.Value,
                vol.TriggerFromEvent);

            abilityobj.AddComponent<icegonlyifequip>();

            abilityregistrar.registerintodatabase(abilityobj, new DatabaseID(738209400, 1));
        }
    }
}
