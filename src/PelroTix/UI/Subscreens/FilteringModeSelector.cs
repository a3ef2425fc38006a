namespace PelroTix.UI.Subscreens
{
    using PelroTix.Process;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Parent selector for self-containing subscreen which has filter generation settings to save in buttons.
    /// </summary>
    public class FilteringModeSelector : MonoBehaviour
    {
        /// <summary>
        /// What kind of filter generation was selected in this state of the object.
        /// </summary>
        public FilterGenerationMode mode;

        /// <summary>
        /// Activate when this button was pressed.
        /// </summary>
        public Image perChannelPressed;

        /// <summary>
        /// Activate when this button was pressed.
        /// </summary>
        public Image unifiedSoundFieldPressed;

        /// <summary>
        /// Activate when this button was pressed.
        /// </summary>
        public Image globalPressed;

        /// <summary>
        /// Select per-channel filter generation.
        /// </summary>
        public void OnPerChannel() => mode = FilterGenerationMode.perChannel;

        /// <summary>
        /// Select unified sound field filter generation.
        /// </summary>
        public void OnUnifiedSoundField() => mode = FilterGenerationMode.unifiedSoundField;

        /// <summary>
        /// Select true global filter generation.
        /// </summary>
        public void OnGlobal() => mode = FilterGenerationMode.trueGlobal;

        /// <summary>
        /// Update button activities.
        /// </summary>
        void LateUpdate()
        {
            // Run in LateUpdate so that a mode changed by a button click earlier in the frame is
            // shown in the same frame.
            HandleButton(FilterGenerationMode.perChannel, perChannelPressed);
            HandleButton(FilterGenerationMode.unifiedSoundField, unifiedSoundFieldPressed);
            HandleButton(FilterGenerationMode.trueGlobal, globalPressed);
        }

        /// <summary>
        /// Update a button's activity.
        /// </summary>
        /// <param name="buttonMode">The button's selected mode.</param>
        /// <param name="pressed">The highlight for the currently selected mode.</param>
        void HandleButton(FilterGenerationMode buttonMode, Image pressed)
        {
            // The highlight is only switched when its state differs, which avoids calling
            // SetActive every frame.
            if (pressed.gameObject.activeSelf != (buttonMode == mode))
            {
                pressed.gameObject.SetActive(buttonMode == mode);
            }
        }
    }
}
