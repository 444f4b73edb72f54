// Stand-in for Unity's Camera (DrainPlan runs without Unity): an orthographic camera's screen/world maths.
// Render is the renderer's stand-in: it fills the target texture with the background colour and draws nothing.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5;
        [SerializeField] internal Color backgroundColor = new Color(1, 1, 1, 1);
        RenderTexture m_Target;

        public static Camera main
        {
            get
            {
                Camera best = null;
                foreach (var c in Engine.AllComponents<Camera>())
                    if (c.CompareTag("MainCamera") && (best == null || c.id < best.id)) best = c;
                return best;
            }
        }

        /// <summary>
        /// Fixed true in this stub; a Unity camera can also be perspective.
        /// </summary>
        public bool orthographic => true;
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public RenderTexture targetTexture { get => m_Target; set => m_Target = value; }

        public void Render() => m_Target?.Fill(backgroundColor);

        float Aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x / Screen.width * 2 - 1) * m_OrthographicSize * Aspect,
                                    (position.y / Screen.height * 2 - 1) * m_OrthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (m_OrthographicSize * Aspect) + 1) / 2 * Screen.width,
                               (local.y / m_OrthographicSize + 1) / 2 * Screen.height, local.z);
        }
    }
}
