/*
 * Removes Death-type pins from the minimap when a tombstone despawns, when a player dies with an
 * empty inventory, or when the force-remove key is pressed. All three routes end in
 * RemoveDeathPinAt, which does nothing unless AutoRemoveDeathPin is on and Plugin.IsZenMapLoaded
 * is false.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zen;

namespace ZenCompass;

[HarmonyPatch]
internal static class DeathPinPatch
{
    #region Tile Death Pins

    private static void RemoveDeathPin(TombStone tombstone)
    {
        RemoveDeathPinAt(tombstone.transform.position);
    }

    private static void RemoveDeathPinAt(Vector3 worldPosition, float radius = 5f)
    {
        if (!Configs.AutoRemoveDeathPin.Value)
            return;

        if (Plugin.IsZenMapLoaded)
        {
            Logging<Plugin>.Info("ZenMap is handling death pin cleanup");
            return;
        }

        Logging<Plugin>.Info($"Looking death pins on map at {worldPosition}");

        // Only the closest pin within radius is checked, and it is removed only if it is a Death
        // pin, so a nearer pin of another type leaves the death pin in place.
        var pin = Minimap.instance.GetClosestPin(worldPosition, radius);

        if (pin is { m_type: Minimap.PinType.Death })
        {
            Minimap.instance.RemovePin(pin);
            Logging<Plugin>.Info($"Pin found and removed at {worldPosition}");
        }
        else
        {
            Logging<Plugin>.Info("Pin not found.");
        }
    }

    internal static void CheckForceRemoveButtonPress()
    {
        if (!Player.m_localPlayer) return;
        if (ZInput.GetKeyDown(Configs.ForceRemoveDeathPinKey.Value))
            RemoveDeathPinAt(Player.m_localPlayer.transform.position);
    }

    // Despawn event is when the tombstone disappears (either by looting or despawning on its own)
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(TombStone), nameof(TombStone.UpdateDespawn))]
    private static IEnumerable<CodeInstruction> TombStone_UpdateDespawn(IEnumerable<CodeInstruction> codes)
    {
        // Inject a call to RemoveDeathPin(this) before the final return

        var call = AccessTools.Method(typeof(DeathPinPatch), nameof(RemoveDeathPin));

        // End moves to the last instruction and Insert places the new code before it, so Ldarg_0
        // passes the tombstone (this) to RemoveDeathPin just before the method returns.
        return new CodeMatcher(codes).End().
            Insert(
                new CodeInstruction(OpCodes.Ldarg_0),
                new CodeInstruction(OpCodes.Call, call)
            ).InstructionEnumeration();
    }

    #endregion Tile Death Pins

    #region Player Death Pins

    [HarmonyPatch(typeof(Player), nameof(Player.OnDeath))]
    private static class PlayerOnDeath
    {
        private static bool _isInvEmpty;

        /// <summary>
        /// CompassItem's death prefix runs first by priority and may already have taken navigation
        /// items out, so an inventory holding only those counts as empty here.
        /// </summary>
        [UsedImplicitly]
        private static void Prefix(Player __instance) =>
            _isInvEmpty = __instance.GetInventory().NrOfItems() == 0;

        [UsedImplicitly]
        private static void Postfix(Player __instance)
        {
            if (_isInvEmpty)
                RemoveDeathPinAt(__instance.transform.position);
        }
    }

    #endregion Player Death Pins
}
