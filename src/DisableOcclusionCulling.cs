using UnityEngine;
using UnityEngine.Rendering;

public class DisableOcclusionCulling : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Both calls need a Renderer on this object; only shadow casting and receiving are turned
        // off here.
        GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
        GetComponent<Renderer>().receiveShadows = false;
    }
}
