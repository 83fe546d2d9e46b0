// Stand-in for the Unity engine: SpringJoint (state only; the physics stand-in does not pull on it).
namespace UnityEngine {
    public class SpringJoint : Component {
        [SerializeField] private Rigidbody m_ConnectedBody;
        [SerializeField] private float m_Spring = 10f;

        public Rigidbody connectedBody { get => m_ConnectedBody; set => m_ConnectedBody = value; }
        public float spring { get => m_Spring; set => m_Spring = value; }
    }
}
