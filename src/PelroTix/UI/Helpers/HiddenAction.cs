using System;

using UnityEngine;
using UnityEngine.Events;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Performs an action after hidden criteria has been met.
    /// </summary>
    public class HiddenAction : MonoBehaviour
    {
        /// <summary>
        /// Number of presses required.
        /// </summary>
        public int presses = 8;

        /// <summary>
        /// Number of seconds within which the presses must occur.
        /// </summary>
        public float timeSpan = 2;

        /// <summary>
        /// Action to perform.
        /// </summary>
        public UnityEvent action;

        /// <summary>
        /// Ring of the most recent press times, oldest first, holding exactly the number of presses
        /// required.
        /// </summary>
        float[] times;

        /// <summary>
        /// To call when the object is pressed.
        /// </summary>
        public void OnClick()
        {
            // Shifts every time one slot toward the start and drops the oldest, freeing the last
            // slot for this press.
            Array.Copy(times, 1, times, 0, times.Length - 1);

            // Fires only when the oldest of the stored presses is within the time span of this
            // one. Unfilled slots stay at negative infinity, so fewer presses than required never
            // fire. With 8 presses and 2 seconds, eight taps within 2 seconds trigger the action,
            // and each further quick tap triggers it again.
            if ((times[^1] = Time.time) - times[0] < timeSpan)
                action.Invoke();
        }

        void Start()
        {
            // Sized once here, so changing presses later has no effect on the stored times.
            times = new float[presses];

            for (int i = 0; i < times.Length; ++i)
                times[i] = float.NegativeInfinity;
        }
    }
}
