using UnityEngine;

/// <summary>
/// Stand-in for the licence check. The licensing service is not here, so the check always
/// refuses: isActive is false and nothing can make it true (no key, setting or start passes it).
/// </summary>
public class LicenseManager : MonoBehaviour
{
    public bool isActive => false;
}
