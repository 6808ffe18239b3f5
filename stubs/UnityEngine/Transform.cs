// Stand-in for Unity's Transform: local pose, parents and children, world pose from the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, SetParent with worldPositionStays keeps only world position and rotation,
    /// while Unity also changes local scale to hold the world scale.
    /// </summary>
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var (p, q) = (position, rotation);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
                SetPositionAndRotation(p, q);
        }

        public Matrix4x4 localToWorldMatrix =>
            (parentTransform == null ? Matrix4x4.identity : parentTransform.localToWorldMatrix)
            * Matrix4x4.TRS(localPosition, localRotation, localScale);

        public Vector3 position
        {
            get => localToWorldMatrix.GetColumn(3);
            set => localPosition = parentTransform == null ? value
                : parentTransform.localToWorldMatrix.inverse.MultiplyPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void SetPositionAndRotation(Vector3 p, Quaternion q)
        {
            position = p;
            rotation = q;
        }

        public bool IsChildOf(Transform t)
        {
            for (var x = this; x != null; x = x.parentTransform)
                if (x == t)
                    return true;
            return false;
        }
    }
}
