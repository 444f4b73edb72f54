// Stand-in for Unity's UnityEngine.GameObject (DrainPlan runs without Unity): components, active state, tags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool m_Active = true;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            var t = rect ? new RectTransform() : new Transform();
            t.go = this;
            components.Add(t);
            Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool wasActive = activeInHierarchy;
            m_Active = value;
            if (activeInHierarchy != wasActive) Engine.ActiveChanged(this, !wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                // Unity swaps the Transform for a RectTransform when a UI component needs one.
                var old = transform;
                var rt = new RectTransform { go = this };
                rt.CopyFrom(old);
                components[0] = rt;
                foreach (Transform child in old.children) child.parentT = rt;
                rt.children.AddRange(old.children);
                if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
                rt.parentT = old.parentT;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        internal Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        internal IEnumerable<T> GetComponents<T>()
        {
            foreach (var c in components.ToArray())
                if (!c.destroyed && c is T t) yield return t;
        }

        public T GetComponentInChildren<T>()
        {
            // This object's own component is returned even when the object is inactive, unlike
            // Unity, whose default search finds components only on active objects.
            var found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf) continue;
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            list.AddRange(GetComponents<T>());
            foreach (Transform child in transform)
                if (includeInactive || child.gameObject.activeSelf) child.gameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            // Inactive ancestors are searched too, unlike Unity's default, which skips them.
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }
}
