// Stand-in for the Unity engine: transforms (position and scale in a parent/child hierarchy, no rotation)
// and UI rect transforms.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition);
            set => localPosition = parentTransform is null ? value : Divide(value - parentTransform.position, parentTransform.lossyScale);
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }


        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves under a new parent (null: a root), keeping the world position and scale if asked.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform t = parent; t is not null; t = t.parentTransform)
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError($"{name} can't be parented under itself or its child.");
                    return;
                }
            Vector3 worldPosition = position, worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                localScale = parent is null ? worldScale : Divide(worldScale, parent.lossyScale);
            }
            gameObject.RefreshTree();
        }

        static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x != 0 ? a.x / b.x : a.x, b.y != 0 ? a.y / b.y : a.y, b.z != 0 ? a.z / b.z : a.z);
    }

    /// <summary>
    /// A UI transform. Its size is <see cref="sizeDelta"/> plus the part of the parent's size between the anchors;
    /// the pivot is the centre. A canvas's rect is the screen in canvas units.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);

        public Rect rect
        {
            get
            {
                Vector2 size = Size;
                return new Rect(-size.x * .5f, -size.y * .5f, size.x, size.y);
            }
        }

        Vector2 Size
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                if (canvas)
                    return new Vector2(Screen.width / canvas.scaleFactor, Screen.height / canvas.scaleFactor);
                if (parentTransform is not RectTransform parentRect)
                    return sizeDelta;
                Vector2 parentSize = parentRect.Size;
                return new Vector2(sizeDelta.x + parentSize.x * (anchorMax.x - anchorMin.x),
                    sizeDelta.y + parentSize.y * (anchorMax.y - anchorMin.y));
            }
        }
    }
}
