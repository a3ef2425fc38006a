using UnityEngine;

namespace LorbeRen.Unity
{
    /// <summary>
    /// Provides haptic feedback on devices that support it.
    /// </summary>
    public class HapticFeedbackManager : MonoBehaviour
    {
        /// <summary>
        /// Gives haptic feedback if available.
        /// </summary>
        public static bool HapticFeedback() => false;
    }
}
