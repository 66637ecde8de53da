/*
 * Declares ShopItemType with members Ability, PsylinkNeuroformer and PsylinkUpgrade for shop
 * items.
 */
using RimWorld;
using Verse;

namespace ColonistEvolution
{
    public enum ShopItemType
    {
        Ability,
        PsylinkNeuroformer,
        PsylinkUpgrade
    }
}
