// Stand-in for the licence check: the licensing service is not here, so the check always refuses.
using UnityEngine;

/// <summary>
/// isActive is false and nothing can make it true (no key, setting or start passes it).
/// </summary>
public class LicenseManager : MonoBehaviour
{
    public bool isActive => false;
}
