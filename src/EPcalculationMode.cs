/*
 * Declares EPcalculationMode, an enum with members ByValue, ByRaidPoints and PerEnemy.
 */
using RimWorld;
using Verse;
using UnityEngine;

namespace ColonistEvolution
{
    public enum EPcalculationMode
    {
        ByValue,
        ByRaidPoints,
        PerEnemy
    }
}
