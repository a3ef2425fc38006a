namespace PelroTix.UI.Helpers
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using LorbeRen.Unity;

    /// <summary>
    /// A flexible component that acts like a button's visuals where the button's hit box is larger.
    /// </summary>
    public class ButtonImagizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// The button in interest.
        /// </summary>
        public Button button;

        /// <summary>
        /// The button's child that displays its text.
        /// </summary>
        public Text text;

        /// <summary>
        /// A container to display when hovering over the button.
        /// </summary>
        public GameObject hover;

        /// <summary>
        /// Color of the hovered text.
        /// </summary>
        public Color hoverColor;

        /// <summary>
        /// A container to display when the button was pressed.
        /// </summary>
        public GameObject pressed;

        /// <summary>
        /// Color of the pressed text.
        /// </summary>
        public Color pressedColor;

        /// <summary>
        /// Optional container that is visible when the button was not hovered and pressed.
        /// </summary>
        public GameObject unselected;

        /// <summary>
        /// Image to display on the button.
        /// </summary>
        public Image image;

        /// <summary>
        /// Color of the image while hovering.
        /// </summary>
        public Color imageHoverColor;

        /// <summary>
        /// Text color of the button when neither pressed nor hovered.
        /// </summary>
        Color unselectedColor;

        /// <summary>
        /// Initial scale of the image.
        /// </summary>
        Vector3 imageSize;

        /// <summary>
        /// Color of the image when neither pressed nor hovered.
        /// </summary>
        Color imageColor;

        /// <summary>
        /// Hover the button.
        /// </summary>
        public void OnPointerEnter(PointerEventData e)
        {
            using (new Tracer.Function())
            {
                text.color = hoverColor;

                if (unselected)
                {
                    unselected.SetActive(false);
                }

                hover.SetActive(true);

                if (image)
                {
                    image.color = imageHoverColor;
                }
            }
        }

        /// <summary>
        /// Unhover the button.
        /// </summary>
        public void OnPointerExit(PointerEventData e)
        {
            using (new Tracer.Function())
            {
                text.color = unselectedColor;
                hover.SetActive(false);

                if (unselected)
                {
                    unselected.SetActive(true);
                }

                if (image)
                {
                    image.color = imageColor;
                }
            }
        }

        /// <summary>
        /// Press the button.
        /// </summary>
        public void OnPointerDown(PointerEventData e)
        {
            using (new Tracer.Function())
            {
                // Haptic feedback comes first so it is felt on touch, before the visuals change.
                HapticFeedbackManager.HapticFeedback();
                text.color = pressedColor;
                hover.SetActive(false);
                pressed.SetActive(true);

                if (image)
                {
                    image.transform.localScale = imageSize * 0.95f;
                }
            }
        }

        /// <summary>
        /// Release the button.
        /// </summary>
        public void OnPointerUp(PointerEventData e)
        {
            using (new Tracer.Function())
            {
                text.color = unselectedColor;
                pressed.SetActive(false);

                if (unselected)
                {
                    unselected.SetActive(true);
                }

                if (image)
                {
                    image.transform.localScale = imageSize;
                }
            }
        }

        /// <summary>
        /// Save image gauges.
        /// </summary>
        void Awake()
        {
            using (new Tracer.Function())
            {
                // Awake records the colour and scale set in the editor as the resting state.
                // OnPointerExit, OnPointerUp and OnEnable restore these values.
                unselectedColor = text.color;

                if (image)
                {
                    imageSize = image.transform.localScale;
                    imageColor = image.color;
                }
            }
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        void OnEnable()
        {
            using (new Tracer.Function())
            {
                // The visuals are reset whenever the button becomes enabled, because a button
                // hidden while pressed or hovered never received its exit or up event.
                text.color = unselectedColor;

                if (hover.activeSelf)
                {
                    hover.SetActive(false);
                }

                if (pressed.activeSelf)
                {
                    pressed.SetActive(false);
                }

                if (unselected && !unselected.activeSelf)
                {
                    unselected.SetActive(true);
                }

                if (image)
                {
                    image.transform.localScale = imageSize;
                    image.color = imageColor;
                }
            }
        }
    }
}
