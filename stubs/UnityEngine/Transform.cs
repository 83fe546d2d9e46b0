// Stand-in for the Unity engine: Transform (hierarchy and TRS parent math) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public virtual Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        internal Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetSiblingIndex(int index) {
            // A root transform keeps its place in this stub, unlike Unity, where SetSiblingIndex
            // on a root reorders it among the scene's root objects.
            if (parentT == null) return;
            var l = parentT.children;
            l.Remove(this);
            l.Insert(Math.Clamp(index, 0, l.Count), this);
        }

        public Vector3 position {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>Scale to world, ignoring skew from rotated parents.</summary>
        internal Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

        public Vector3 up { get => rotation * new Vector3(0, 1, 0); set => rotation = FromTo(new Vector3(0, 1, 0), value); }
        /// <summary>
        /// This can only be read, and only inside this assembly, whereas Unity's Transform.forward
        /// is public and can also be set to turn the transform.
        /// </summary>
        internal Vector3 forward => rotation * new Vector3(0, 0, 1);

        internal Vector3 TransformPoint(Vector3 p) {
            p = localRot * Vector3.Scale(localScl, p) + localPosition;
            return parentT == null ? p : parentT.TransformPoint(p);
        }
        internal Vector3 InverseTransformPoint(Vector3 p) {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            p = Quaternion.Inverse(localRot) * (p - localPosition);
            return new Vector3(Div(p.x, localScl.x), Div(p.y, localScl.y), Div(p.z, localScl.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.World ? translation : rotation * translation;
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRot = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);

        static Quaternion FromTo(Vector3 a, Vector3 b) {
            a = a.normalized; b = b.normalized;
            float d = Vector3.Dot(a, b);
            if (d < -0.999999f) return Quaternion.AngleAxis(180f, new Vector3(0, 0, 1));
            var c = Vector3.Cross(a, b);
            var q = new Quaternion(c.x, c.y, c.z, 1f + d);
            float m = (float)Math.Sqrt(Quaternion.Dot(q, q));
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) {
            if (p == parentT) return;
            for (var a = p; a != null; a = a.parentT) if (a == this) return;
            Vector3 pos = position, scl = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scl.x, ps.x), Div(scl.y, ps.y), Div(scl.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.Refresh(gameObject);
        }

        /// <summary>Puts a new transform of the given type in this one's place (hierarchy and local values kept).</summary>
        internal Transform ReplaceWith(Type type) {
            if (type.IsInstanceOfType(this)) return this;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.go = go;
            t.parentT = parentT;
            t.CopyLocal(this);
            t.localPosition = localPosition;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
            t.children = children;
            foreach (var c in children) c.parentT = t;
            go.components[0] = t;
            isDestroyed = true;
            return t;
        }

        internal virtual void CopyLocal(Transform o) {
            localPos = o.localPosition;
            localRot = o.localRot;
            localScl = o.localScl;
        }
    }

    /// <summary>Stored as in Unity: anchors, anchoredPosition, sizeDelta and pivot; localPosition x/y follows from the parent's rect.</summary>
    public class RectTransform : Transform {
        Vector2 anchorMinV = new Vector2(0.5f, 0.5f), anchorMaxV = new Vector2(0.5f, 0.5f), pivotV = new Vector2(0.5f, 0.5f);
        Vector2 anchoredPos, sizeDeltaV = new Vector2(100, 100);

        public Vector2 anchorMin { get => anchorMinV; set => anchorMinV = value; }
        public Vector2 anchorMax { get => anchorMaxV; set => anchorMaxV = value; }
        public Vector2 pivot { get => pivotV; set => pivotV = value; }
        public Vector2 anchoredPosition { get => anchoredPos; set => anchoredPos = value; }
        public Vector2 sizeDelta { get => sizeDeltaV; set => sizeDeltaV = value; }

        Rect ParentRect => parentT is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 AnchorLo { get { var r = ParentRect; return r.min + Vector2.Scale(anchorMinV, r.size); } }
        Vector2 AnchorHi { get { var r = ParentRect; return r.min + Vector2.Scale(anchorMaxV, r.size); } }
        Vector2 AnchorRef { get { Vector2 lo = AnchorLo, hi = AnchorHi; return new Vector2(lo.x + (hi.x - lo.x) * pivotV.x, lo.y + (hi.y - lo.y) * pivotV.y); } }

        internal Rect rect {
            get {
                var size = AnchorHi - AnchorLo + sizeDeltaV;
                return new Rect(-pivotV.x * size.x, -pivotV.y * size.y, size.x, size.y);
            }
        }
        public override Vector3 localPosition {
            get { var a = AnchorRef + anchoredPos; return new Vector3(a.x, a.y, localPos.z); }
            set { anchoredPos = (Vector2)value - AnchorRef; localPos.z = value.z; }
        }
        public Vector2 offsetMin {
            get => anchoredPos - Vector2.Scale(sizeDeltaV, pivotV);
            set { var d = value - offsetMin; sizeDeltaV -= d; anchoredPos += Vector2.Scale(d, Vector2.one - pivotV); }
        }
        public Vector2 offsetMax {
            get => anchoredPos + Vector2.Scale(sizeDeltaV, Vector2.one - pivotV);
            set { var d = value - offsetMax; sizeDeltaV += d; anchoredPos += Vector2.Scale(d, pivotV); }
        }

        internal override void CopyLocal(Transform o) {
            base.CopyLocal(o);
            if (o is RectTransform r) {
                anchorMinV = r.anchorMinV; anchorMaxV = r.anchorMaxV; pivotV = r.pivotV;
                anchoredPos = r.anchoredPos; sizeDeltaV = r.sizeDeltaV;
            }
        }
    }
}
