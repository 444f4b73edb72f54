// Stand-in for Unity's 2D physics queries and colliders: UnityEngine.Collider2D, BoxCollider2D,
// CircleCollider2D, Physics2D and the 3D BoxCollider (DrainPlan runs without Unity).
// There is no simulation; OverlapCircleAll tests the colliders' axis-aligned shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        // Centre of the shape in the object's local space.
        [SerializeField] internal Vector2 offset = Vector2.zero;

        internal Vector2 WorldCenter()
        {
            Vector3 scale = transform.lossyScale;
            Vector3 position = transform.position;
            return new Vector2(position.x + offset.x * scale.x, position.y + offset.y * scale.y);
        }

        // Whether the shape touches the circle at point with the given radius.
        internal virtual bool OverlapsCircle(Vector2 point, float radius) => false;
    }

    internal sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] internal Vector2 size = new Vector2(1f, 1f);

        internal override bool OverlapsCircle(Vector2 point, float radius)
        {
            Vector3 scale = transform.lossyScale;
            Vector2 center = WorldCenter();
            float halfX = Math.Abs(size.x * scale.x) * 0.5f;
            float halfY = Math.Abs(size.y * scale.y) * 0.5f;
            // Distance from the circle's centre to the nearest point of the box.
            float dx = point.x - Mathf.Clamp(point.x, center.x - halfX, center.x + halfX);
            float dy = point.y - Mathf.Clamp(point.y, center.y - halfY, center.y + halfY);
            return dx * dx + dy * dy <= radius * radius;
        }
    }

    internal sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] internal float radius = 0.5f;

        internal override bool OverlapsCircle(Vector2 point, float otherRadius)
        {
            // Unity scales the radius by the larger of the x and y scale.
            Vector3 scale = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            return Vector2.Distance(WorldCenter(), point) <= r + otherRadius;
        }
    }

    public static class Physics2D
    {
        // Every enabled collider on an active object whose shape touches the circle.
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D collider in Engine.AllComponents<Collider2D>())
            {
                if (collider == null || collider.gameObject == null)
                    continue;
                if (!collider.enabled || !collider.gameObject.activeInHierarchy)
                    continue;
                if (collider.OverlapsCircle(point, radius))
                    found.Add(collider);
            }
            return found.ToArray();
        }
    }

    public sealed class BoxCollider : Component
    {
        [SerializeField] Vector3 m_Size = new Vector3(1f, 1f, 1f);

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }
    }
}
