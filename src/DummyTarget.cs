using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MyFirstMod
{
    // A training target. Every shadow goes for it as it would for an enemy player;
    // it logs each hit it takes and the total so far.
    public class DummyTarget : MonoBehaviour
    {
        /// <summary>
        /// Kept in step by Awake and OnDestroy, so it lists only live dummies.
        /// </summary>
        public static readonly List<DummyTarget> All = new List<DummyTarget>();

        private float taken;

        private void Awake() { All.Add(this); }

        private void OnDestroy() { All.Remove(this); }

        public void TakeHit(float amount)
        {
            // The total only grows and is never reset.
            taken += amount;
            Debug.Log("[Dummy] took " + amount.ToString("F1") + " (total " + taken.ToString("F1") + ")");
        }

        // `ticks` hits of `perTick`, one every `interval` seconds.
        public void Burn(float perTick, int ticks, float interval)
        {
            // The coroutine belongs to this object, so remaining ticks stop if it is destroyed or
            // deactivated.
            StartCoroutine(Burning(perTick, ticks, interval));
        }

        private IEnumerator Burning(float perTick, int ticks, float interval)
        {
            for (int i = 0; i < ticks; i++)
            {
                // The wait comes before each hit. With 3 ticks every 0.5 s, hits land at 0.5, 1.0
                // and 1.5 s.
                yield return new WaitForSeconds(interval);
                TakeHit(perTick);
            }
        }
    }
}
