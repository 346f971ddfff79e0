/*
 * Holds a static flag, false by default, that any code can read or set.
 */
using UnityEngine;
using QuameVio.ZallaVan;
public static class CheatCohort
{
    public static bool useDeviceTimeAsServerTime = false;
}
