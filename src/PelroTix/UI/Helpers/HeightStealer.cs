using UnityEngine;

using LorbeRen.Unity;

namespace PelroTix.UI.Helpers
{
    /// <summary>
    /// Steals height from another component.
    /// </summary>
    public class HeightStealer : MonoBehaviour
    {
        /// <summary>
        /// Take the height of this component.
        /// </summary>
        [Tooltip("Take the height of this component.")]
        public RectTransform source;

        /// <summary>
        /// Additional height to add.
        /// </summary>
        [Tooltip("Additional height to add.")]
        public float extra;

        /// <summary>
        /// Cached in Start so Update does not look the component up every frame.
        /// </summary>
        RectTransform target;

        void Start()
        {
            using var tracer = new Tracer.Function();

            target = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Copies the source height every frame so this element follows later size changes, keeping
        /// its own width. With a source height of 100 and an extra of 20, the height becomes 120.
        /// </summary>
        void Update() => target.sizeDelta = new Vector2(target.sizeDelta.x, source.sizeDelta.y + extra);
    }
}
