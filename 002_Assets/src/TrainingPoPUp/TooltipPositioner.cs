/*
 * Keeps a tooltip rect attached along one edge of a parent rect. SetPosition chooses the pair.
 * Each frame, Update reparents the tooltip if needed and reapplies the edge, inset and size.
 */
using UnityEngine;

public class TooltipPositioner : MonoBehaviour
{
    public RectTransform parentRect;
    public RectTransform tooltipRect;
    public float offest = 30f;
    public RectTransform.Edge _edge = RectTransform.Edge.Bottom;
    public float inset = 30f;
    public float size = 600f;

    public void SetPosition(RectTransform pRect, RectTransform ttRect)
    {
        parentRect = pRect;
        tooltipRect = ttRect;

        SetEdge();
        CheckBounds();
    }

    // Update is called once per frame
    void Update()
    {
        if (tooltipRect != null && parentRect != null)
        {
            // Reparents only when the parent differs, then resets the rect before it is placed
            // again.
            if (parentRect != tooltipRect.parent)
            {
                tooltipRect.SetParent(parentRect);
                tooltipRect.Reset();
            }

            // With the defaults of Bottom, 30 and 600, the tooltip sits 30 units above the
            // parent's bottom edge and is 600 units tall.
            tooltipRect.SetInsetAndSizeFromParentEdge(_edge, inset, size);
        }
    }

    void SetEdge()
    {
    }

    void CheckBounds()
    {
    }
}
