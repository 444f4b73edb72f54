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
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;

        // True once m_Material is this renderer's own copy.
        [NonSerialized] bool materialIsInstance;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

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

        public bool receiveShadows
        {
            get => m_ReceiveShadows;
            set => m_ReceiveShadows = value;
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => m_ShadowCastingMode;
            set => m_ShadowCastingMode = value;
        }
    }

    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1,
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] List<Vector3> m_Positions = new List<Vector3>();
        [SerializeField] bool m_Loop;
        [SerializeField] Color m_StartColor = Color.white;
        [SerializeField] Color m_EndColor = Color.white;
        [SerializeField] float m_StartWidth = 1f;
        [SerializeField] float m_EndWidth = 1f;
        [SerializeField] int m_NumCapVertices;
        [SerializeField] int m_NumCornerVertices;
        [SerializeField] LineTextureMode m_TextureMode = LineTextureMode.Stretch;
        [SerializeField] Vector2 m_TextureScale = new Vector2(1f, 1f);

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

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public Color startColor
        {
            get => m_StartColor;
            set => m_StartColor = value;
        }

        public Color endColor
        {
            get => m_EndColor;
            set => m_EndColor = value;
        }

        public float startWidth
        {
            get => m_StartWidth;
            set => m_StartWidth = value;
        }

        public float endWidth
        {
            get => m_EndWidth;
            set => m_EndWidth = value;
        }

        public int numCapVertices
        {
            get => m_NumCapVertices;
            set => m_NumCapVertices = value;
        }

        public int numCornerVertices
        {
            get => m_NumCornerVertices;
            set => m_NumCornerVertices = value;
        }

        public LineTextureMode textureMode
        {
            get => m_TextureMode;
            set => m_TextureMode = value;
        }

        public Vector2 textureScale
        {
            get => m_TextureScale;
            set => m_TextureScale = value;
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
        [SerializeField] Color m_Color = Color.white;

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }
}
