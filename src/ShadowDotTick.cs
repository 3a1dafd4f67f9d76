/*
 * A single flag, Active, with a separate copy per thread, starting false.
 */
using System.Reflection.Emit;
using HarmonyLib;
using UnboundLib;
using UnityEngine;

namespace MyFirstMod
{
    internal static class DotTick { [System.ThreadStatic] public static bool Active; }
}
