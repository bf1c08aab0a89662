// Stand-in for Unity's Transform (see README).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform parentForm;
        internal List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentForm; }
            set
            {
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                if (parentForm != null) parentForm.children.Remove(this);
                parentForm = value;
                if (value != null) value.children.Add(this);
                position = pos;
                rotation = rot;
                Vector3 ps = value != null ? value.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        internal void SetParentLocal(Transform p)
        {
            parentForm = p;
            p.children.Add(this);
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        public Vector3 position
        {
            get { return parentForm != null ? parentForm.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parentForm != null ? parentForm.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentForm != null ? parentForm.rotation * localRotation : localRotation; }
            set { localRotation = parentForm != null ? Quaternion.Inverse(parentForm.rotation) * value : value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (parentForm == null) return localScale;
                Vector3 p = parentForm.lossyScale;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }

        public Vector3 TransformPoint(Vector3 v)
        {
            Vector3 local = localPosition + localRotation * new Vector3(v.x * localScale.x, v.y * localScale.y, v.z * localScale.z);
            return parentForm != null ? parentForm.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 v = parentForm != null ? parentForm.InverseTransformPoint(w) : w;
            v = Quaternion.Inverse(localRotation) * (v - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }

        /// <summary>
        /// This stub only matches direct children whose name equals the argument exactly, unlike
        /// Unity, which also reads a name containing '/' as a path down through descendants.
        /// </summary>
        public Transform Find(string name)
        {
            foreach (Transform t in children)
                if (t.gameObject.name == name && !t.destroyed) return t;
            return null;
        }

        public IEnumerator GetEnumerator() { return children.FindAll(t => !t.destroyed).GetEnumerator(); }

        internal override void CopyTo(Component copy)
        {
            Transform t = (Transform)copy;
            t.localPosition = localPosition;
            t.localRotation = localRotation;
            t.localScale = localScale;
        }
    }
}
