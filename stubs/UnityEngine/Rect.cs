// Stand-in for Unity's UnityEngine.Rect and UnityEngine.Bounds (DrainPlan runs without Unity).
using System;

namespace UnityEngine
{
    // A 2D rectangle given by its minimum corner and its size.
    [Serializable]
    public struct Rect
    {
        float m_XMin;
        float m_YMin;
        float m_Width;
        float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public float x => m_XMin;
        public float y => m_YMin;
        public float width => m_Width;
        public float height => m_Height;
        public float xMin => m_XMin;
        public float xMax => m_XMin + m_Width;
        public float yMin => m_YMin;
        public float yMax => m_YMin + m_Height;

        // Minimum edges are inside, maximum edges are not (a negative size contains nothing).
        public bool Contains(Vector2 point) =>
            point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
    }

    // An axis-aligned box given by its centre and its extents (half the size).
    [Serializable]
    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center => m_Center;
        public Vector3 size => m_Extents * 2f;
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;

        // Grows the box so that it holds point.
        public void Encapsulate(Vector3 point)
        {
            Vector3 newMin = Vector3.Min(min, point);
            Vector3 newMax = Vector3.Max(max, point);
            m_Extents = (newMax - newMin) * 0.5f;
            m_Center = newMin + m_Extents;
        }
    }
}
