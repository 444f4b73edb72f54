// Stand-in for Unity's Transform, RectTransform and RectTransformUtility (DrainPlan runs without Unity).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = new Vector3(1, 1, 1);
        bool changed = true;

        internal virtual Vector3 LocalPos { get => localPos; set => localPos = value; }

        internal virtual void CopyFrom(Transform other)
        {
            LocalPos = other.LocalPos;
            localRot = other.localRot;
            localScl = other.localScl;
        }

        void Changed()
        {
            changed = true;
            foreach (var c in children) c.Changed();
        }

        public Vector3 localPosition { get => LocalPos; set { LocalPos = value; Changed(); } }
        public Quaternion localRotation { get => localRot; set { localRot = value; Changed(); } }
        public Vector3 localScale { get => localScl; set { localScl = value; Changed(); } }
        public bool hasChanged { get => changed; set => changed = value; }

        public Vector3 position
        {
            get => parentT == null ? LocalPos : parentT.TransformPoint(LocalPos);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 right { set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        internal Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

        public Transform parent => parentT;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);

        public void SetAsFirstSibling()
        {
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(0, this);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        internal void SetParent(Transform parent, bool worldPositionStays)
        {
            var pos = position;
            var rot = rotation;
            var scl = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = parent == null ? scl : Vector3.Divide(scl, parent.lossyScale);
            }
            Changed();
            if (gameObject.activeInHierarchy != wasActive) Engine.ActiveChanged(gameObject, !wasActive);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = LocalPos + localRot * Vector3.Scale(localScl, position);
            return parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = parentT == null ? position : parentT.InverseTransformPoint(position);
            return Vector3.Divide(Quaternion.Inverse(localRot) * (p - LocalPos), localScl);
        }

        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);

        const float DegToRad = (float)(Math.PI / 180);

        public void Rotate(Vector3 axis, float angle)
        {
            var a = axis.normalized * Mathf.Sin(angle * DegToRad / 2);
            var q = new Quaternion(a.x, a.y, a.z, Mathf.Cos(angle * DegToRad / 2));
            localRotation = localRot * q;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100, 100);
        float m_Z;

        Rect ParentRect => parentT is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.x + pr.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                                   pr.y + pr.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        internal override Vector3 LocalPos
        {
            get { var r = AnchorReference; return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_Z); }
            set { var r = AnchorReference; m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y); m_Z = value.z; }
        }

        internal override void CopyFrom(Transform other)
        {
            if (other is RectTransform o)
            {
                m_AnchorMin = o.m_AnchorMin; m_AnchorMax = o.m_AnchorMax; m_Pivot = o.m_Pivot; m_SizeDelta = o.m_SizeDelta;
            }
            base.CopyFrom(other);
            // The copy is not parented yet: its anchored position is the original's, not worked out from no parent.
            if (other is RectTransform r)
            {
                m_AnchoredPosition = r.m_AnchoredPosition;
            }
        }

        Vector2 Keep(Action change)
        {
            var ap = m_AnchoredPosition;
            change();
            m_AnchoredPosition = ap;
            hasChanged = true;
            return ap;
        }

        public Vector2 anchorMin { get => m_AnchorMin; set => Keep(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Keep(() => m_AnchorMax = value); }
        public Vector2 pivot { get => m_Pivot; set => Keep(() => m_Pivot = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; hasChanged = true; } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; hasChanged = true; } }

        Vector2 Size
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                                   pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
            }
        }

        public Rect rect
        {
            get { var s = Size; return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y); }
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - new Vector2(m_SizeDelta.x * m_Pivot.x, m_SizeDelta.y * m_Pivot.y);
            set
            {
                var d = value - offsetMin;
                sizeDelta = m_SizeDelta - d;
                anchoredPosition = m_AnchoredPosition + new Vector2(d.x * (1 - m_Pivot.x), d.y * (1 - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + new Vector2(m_SizeDelta.x * (1 - m_Pivot.x), m_SizeDelta.y * (1 - m_Pivot.y));
            set
            {
                var d = value - offsetMax;
                sizeDelta = m_SizeDelta + d;
                anchoredPosition = m_AnchoredPosition + new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect;
            var s = m_SizeDelta;
            if (axis == Axis.Horizontal) s.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
            else s.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
            sizeDelta = s;
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans)
        {
            var corners = new Vector3[4];
            bool any = false;
            var bounds = new Bounds(Vector3.zero, Vector3.zero);
            foreach (var rt in trans.GetComponentsInChildren<RectTransform>())
            {
                rt.GetWorldCorners(corners);
                foreach (var c in corners)
                {
                    var p = trans.InverseTransformPoint(c);
                    if (!any) { bounds = new Bounds(p, Vector3.zero); any = true; }
                    else bounds.Encapsulate(p);
                }
            }
            return bounds;
        }
    }
}
