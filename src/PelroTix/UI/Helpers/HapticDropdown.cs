using UnityEngine;

using LorbeRen.Unity;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Gives haptic feedback to dropdown items as they pass the selected item.
    /// </summary>
    public class HapticDropdown : MonoBehaviour
    {
        /// <summary>
        /// The prototype item.
        /// </summary>
        public RectTransform prototype;

        /// <summary>
        /// Height of one dropdown item in local units, taken from the prototype so one vibration
        /// fires per item scrolled past.
        /// </summary>
        float vibratePer;

        int last;

        void Start()
        {
            using var tracer = new Tracer.Function();

            vibratePer = prototype.sizeDelta.y;
        }

        void Update()
        {
            // Integer division by item height turns the content offset into an item index; the
            // cast truncates toward zero, so indices -1..1 around zero share index 0.
            var current = (int)(transform.localPosition.y / vibratePer);

            if (current != last)
            {
                // Vibrates only when the item index changes, not on every frame of movement.
                HapticFeedbackManager.HapticFeedback();
                last = current;
            }
        }
    }
}
