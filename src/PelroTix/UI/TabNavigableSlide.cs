using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PelroTix.UI
{
    /// <summary>
    /// A slide that work like having a form.
    /// </summary>
    public abstract class TabNavigableSlide : Slide
    {
        /// <summary>
        /// Handler for navigation with the Tab key.
        /// </summary>
        [Tooltip("Handler for navigation with the Tab key.")]
        public EventSystem eventSystem;

        /// <summary>
        /// Resets settings defining a form navigation structure.
        /// </summary>
        /// <param name="onEnter">Action to perform when the user presses Enter</param>
        /// <param name="navigationLoop">The fields in the order to navigate to with Tab</param>
        protected void SetupTabbing(Action onEnter, params GameObject[] navigationLoop)
        {
            // Only the screen that set up tabbing last handles keys, even if other screens are
            // still active.
            active = this;
            this.onEnter = onEnter;
            this.navigationLoop = navigationLoop;
        }

        /// <summary>
        /// Call this each frame to set up tabbing.
        /// </summary>
        protected void HandleTabbing()
        {
            if (active != this)
                return;
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                for (int i = 0; i < navigationLoop.Length; ++i)
                    if (eventSystem.currentSelectedGameObject == navigationLoop[i])
                    {
                        // Tab moves to the next field and wraps from the last back to the first;
                        // nothing happens when the focus is outside the loop.
                        eventSystem.SetSelectedGameObject(navigationLoop[(i + 1) % navigationLoop.Length], new BaseEventData(eventSystem));
                        break;
                    }
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Enter closes an open error dialog first, so the key that dismisses an error does
                // not resubmit the form.
                GameObject dialog = Slideshow.Instance.error.gameObject;
                if (dialog.activeSelf)
                    dialog.SetActive(false);
                else
                    onEnter?.Invoke();
            }
        }

        private static TabNavigableSlide active;
        private Action onEnter;
        private GameObject[] navigationLoop;
    }
}
