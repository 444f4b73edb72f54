// Stand-in for Unity's renderers: UnityEngine.Renderer, LineRenderer, MeshRenderer,
// UnityEngine.U2D.SpriteShapeRenderer and UnityEngine.Rendering.ShadowCastingMode (DrainPlan runs without Unity).
// Nothing is drawn; the renderers only keep their settings.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        public bool enabled = true;
        public bool receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

        // True once m_Material is this renderer's own copy.
        [NonSerialized] bool materialIsInstance;

        // Reading gives the renderer its own copy of the assigned material the first time,
        // so changes to it affect this renderer only.
        public Material material
        {
            get
            {
                if (!materialIsInstance && m_Material != null)
                {
                    Material copy = new Material(m_Material);
                    copy.name = m_Material.name + " (Instance)";
                    m_Material = copy;
                    materialIsInstance = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                materialIsInstance = false;
            }
        }

        /// <summary>The material as assigned, for the host's tree (reading does not make a copy).</summary>
        internal Material sharedMaterial => m_Material;
    }

    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1,
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] List<Vector3> m_Positions = new List<Vector3>();
        public bool loop;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public int numCapVertices;
        public int numCornerVertices;
        public LineTextureMode textureMode = LineTextureMode.Stretch;
        public Vector2 textureScale = new Vector2(1f, 1f);

        // Growing adds points at the origin; shrinking drops points from the end.
        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                int count = Math.Max(0, value);
                if (count < m_Positions.Count)
                    m_Positions.RemoveRange(count, m_Positions.Count - count);
                while (m_Positions.Count < count)
                    m_Positions.Add(Vector3.zero);
            }
        }

        // Like Unity, an index out of range logs an error instead of throwing.
        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Count)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return m_Positions[index];
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Count)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        // Sets the first positionCount points; positionCount itself is not changed.
        public void SetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, m_Positions.Count);
            for (int i = 0; i < count; i++)
                m_Positions[i] = positions[i];
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }
}

namespace UnityEngine.U2D
{
    public class SpriteShapeRenderer : Renderer
    {
        public Color color = Color.white;
    }
}
