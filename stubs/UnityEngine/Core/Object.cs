// Stand-in for Unity's UnityEngine.Object (DrainPlan runs without Unity): ids, destroy-as-null, Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int id = --lastId;
        internal static int NextId() => --lastId;
        internal bool destroyed;
        [SerializeField] string m_Name = "";

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : m_Name;
            set { if (this is Component c && c.go != null) c.go.name = value; else m_Name = value ?? ""; }
        }

        /// <summary>
        /// Gives the short type name, as in "Cube (GameObject)"; Unity writes the full one, "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Engine.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Engine.Instantiate(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Engine.Instantiate(original, parent, false, default, default);
        }

        public static T FindFirstObjectByType<T>() where T : Object => Engine.Find<T>();

        public static T FindAnyObjectByType<T>() where T : Object => Engine.Find<T>();
    }
}

namespace UnityEngine.SceneManagement
{
    // Stand-in: the namespace is imported by one script and none of its types is used.
    internal static class SceneManagementPlaceholder { }
}
