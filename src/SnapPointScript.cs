/*
 * Marks one snap point on a road piece. Each frame while CheckSnap is set, it looks for other
 * SnapPoint-tagged colliders within checkRadius. If the parent road is not yet snapped, it moves
 * the road so this point sits on the one it found. That only happens for the road RoadTool
 * currently holds. The point then stops checking, marks the road snapped and registers itself in
 * the road's SnapPoints.
 */
using UnityEngine;

public class SnapPointScript : MonoBehaviour
{
    RoadTool roadTool;
    RoadScript RoadScript;

    public GameObject ColliderOBJ;
    public float checkRadius = 1f;
    public bool CheckSnap;
    private void Start()
    {
        roadTool = FindFirstObjectByType<RoadTool>();
        // The parent object must carry a RoadScript.
        RoadScript = transform.parent.GetComponent<RoadScript>();
        CheckSnap = true;
    }

    void Update()
    {
        if (CheckSnap)
        {
            Collider2D[] nearby = Physics2D.OverlapCircleAll(transform.position, checkRadius);
            foreach (var col in nearby)
            {
                if (col.CompareTag("SnapPoint") && col.gameObject != gameObject)
                {
 
                    // Once any point on the road sets isSnapped, the road's other points stop
                    // snapping.
                    if (!RoadScript.isSnapped)
                    {
                        ColliderOBJ = col.gameObject;
                        SnapToObject();
                    }
                }
            }
        }
    }

    void SnapToObject()
    {
        // For any road other than the tool's RoadObj nothing changes and CheckSnap stays on, so
        // the check repeats every frame.
        if (ColliderOBJ != null && roadTool.RoadObj == transform.parent.gameObject)
        {
            CheckSnap = false;
            RoadScript.isSnapped = true;

            if (!RoadScript.SnapPoints.Contains(this))
            {
                RoadScript.SnapPoints.Add(this);
            }

            // Shifts the parent so this point lands on the target. With the parent at (5,0), this
            // point at (7,0) and the target at (10,3), the offset is (-2,0) and the parent moves
            // to (8,3).
            Vector3 offset = (transform.parent.position) - transform.position;
            Vector3 position = ColliderOBJ.transform.position + offset;

            transform.parent.transform.position = position;
            // During placement, the tool is stopped at the snapped spot; otherwise the road's drag
            // is ended.
            if (roadTool.isPlacingRoad)
            {
                roadTool.canMove = false;
                roadTool.TargetPos = position;
            }
            else
            {
                RoadScript.Dragging = false;
            }
            
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, checkRadius);
    }



}
