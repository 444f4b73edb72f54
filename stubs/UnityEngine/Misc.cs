// Stand-in for Unity's UnityEngine.Animator, Canvas and Grid (DrainPlan runs without Unity).
// Nothing is animated or drawn; the components only keep what they were told.
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public void Play(string stateName)
        {
        }
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] Camera m_WorldCamera;

        public Camera worldCamera
        {
            get => m_WorldCamera;
            set => m_WorldCamera = value;
        }
    }

    public sealed class Grid : Component
    {
    }
}
