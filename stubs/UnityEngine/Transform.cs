// Stand-in for the engine's scripting API (not the engine itself): position, rotation and scale
// of an object, with its parent and children, and real vector and rotation maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Where an object is, how it is turned and scaled, and its place in the object tree.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        /// <summary>
        /// Unity's parent setter keeps the world position, rotation and scale, and changes
        /// localScale to do so. This stub keeps only the world position and rotation, so under a
        /// scaled parent the world scale changes.
        /// </summary>
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 worldPos = position;
                Quaternion worldRot = rotation;
                if (parentTransform != null)
                {
                    parentTransform.children.Remove(this);
                }
                parentTransform = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
                position = worldPos;
                rotation = worldRot;
            }
        }

        public Transform root
        {
            get { return parentTransform == null ? this : parentTransform.root; }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(children).GetEnumerator();
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            // Here scale is applied axis by axis and rotation afterwards. With a rotated child
            // under a non-uniformly scaled ancestor, this gives other points than Unity, which
            // multiplies by the full local-to-world matrix.
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        /// <summary>
        /// Moves along the object's own axes.
        /// </summary>
        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z));
        }

        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }

        /// <summary>
        /// Turns about the object's own axes, by degrees.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRot = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        internal override void CopyTo(Component clone, Func<object, object> remap)
        {
            Transform t = (Transform)clone;
            t.localPos = localPos;
            t.localRot = localRot;
            t.localScl = localScl;
        }
    }
}
