/*
 * Cuts a hole in a full-screen dimming mask so that only one tutorial-tagged UI element stays
 * exposed. SetTarget, or the static Show, stores an id, and TryAcquireTarget looks up the first
 * matching object through TutorialManager. Every frame, Update compares the target's world corners
 * with the previous frame's corners and rebuilds the mask only when they moved. UpdateMask
 * arranges four rectangles around the target's screen-space box in a pinwheel that leaves the box
 * uncovered. If the target disappears, Update warns once and keeps retrying the lookup by id.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialMaskPanel : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.TutorialMask; } }

    public RectTransform topLeft;
    public RectTransform topRight;
    public RectTransform bottomLeft;
    public RectTransform bottomRight;

    private UnityEngine.UI.CanvasScaler scaler;
    private RectTransform myRect;

    private string targetId;
    private RectTransform target;
    private Camera targetCamera;
    private bool visible = false;
    private bool targetLostWarningSent = false;

    /// <summary>
    /// The four corner arrays hold Unity GetWorldCorners order: 0 bottom-left, 1 top-left, 2
    /// top-right, 3 bottom-right. UpdateMask indexes them by that order.
    /// </summary>
    private Vector3[] targetCorners = new Vector3[4];
    private Vector3[] corners = new Vector3[4];
    /// <summary>
    /// Starts as all zeros, so the first comparison registers a change unless the target sits
    /// exactly at the origin. TryAcquireTarget forces the first update anyway.
    /// </summary>
    private Vector3[] lastCorners = new Vector3[4];
    private Vector3[] scaledTargetCorners = new Vector3[4];

    public static void Show(string targetId)
    {
        TutorialMaskPanel panel = UIMgr.Instance.FindPanel<TutorialMaskPanel>();
        // The panel is opened before the target is set, so the forced first mask update in
        // TryAcquireTarget runs on an open panel.
        panel.Open();
        panel.SetTarget(targetId);
    }

    private void Start()
    {
        // UpdateMask and MaskAll read scaler and myRect, so Start must have run before a target is
        // set.
        myRect = GetComponent<RectTransform>();
        scaler = GetComponentInParent<UnityEngine.UI.CanvasScaler>();
    }


    private void Update()
    {
        // Unity's null comparison also treats a destroyed target as null, so a destroyed element
        // falls through to the lost-target branch.
        if (target != null)
        {
            CheckForMaskUpdate();
            return;
        }
        else if (targetId != null)
        {
            // The flag keeps the warning to once per loss. It resets when a target is found or a
            // new id is set, while the lookup is retried every frame.
            if (!targetLostWarningSent)
            {
                targetLostWarningSent = true;
                Debug.LogWarning("Tutorial mask lost target: " + targetId);
            }

            TryAcquireTarget();
        }
    }

    protected override void OnExit()
    {
        target = null;
        targetId = null;
        targetCamera = null;
    }

    public void SetTarget(string targetId)
    {
        this.targetId = targetId;
        // Cleared so that a Screen Space Overlay target leaves it null. TryAcquireTarget only sets
        // it for camera-space canvases.
        targetCamera = null;
        targetLostWarningSent = false;

        if (targetId == null)
        {
            // A null id means cover the whole screen rather than leave the previous hole open.
            MaskAll();
            return;
        }
        TryAcquireTarget();
    }

    private void TryAcquireTarget()
    {
        List<GameObject> tutObjects = TutorialManager.instance.GetTutorialObjects(targetId);
        // If nothing is found, target stays null and Update retries on later frames.
        if (tutObjects.Count > 0)
        {
            if (tutObjects.Count > 1)
            {
                Debug.LogWarning("Tutorial attempting to mask ID with multiple objects: " + targetId);
            }
            target = tutObjects[0].GetComponent<RectTransform>();
            targetLostWarningSent = false;
            Canvas c = target.GetComponentInParent<Canvas>();
            // Overlay canvases keep a null camera, and WorldToScreenPoint then returns the world
            // position unchanged as the screen point.
            if (c.renderMode == RenderMode.ScreenSpaceCamera)
            {
                targetCamera = c.worldCamera;
            }
            // Forced because lastCorners may already equal the new target's corners, for example
            // when it sits where the old target was.
            CheckForMaskUpdate(true);
        }
    }

    private void CheckForMaskUpdate(bool force = false)
    {
        bool hasChanged = force;
        target.GetWorldCorners(corners);
        for (int i = 0; i < 4; ++i)
        {
            // Every corner is copied even after a change is found, so lastCorners always reflects
            // this frame.
            hasChanged |= lastCorners[i] != corners[i];
            lastCorners[i] = corners[i];
        }

        if (!hasChanged)
        {
            return;
        }

        for (int i = 0; i < 4; ++i)
        {
            // targetCorners is rewritten in place by UpdateMask, so it is refilled from the raw
            // world corners on each rebuild.
            targetCorners[i] = corners[i];
        }
        UpdateMask();
    }

    /// <summary>
    /// The bound is scale times the screen size. With scale 1 this clamps pixel positions, and with
    /// the pixel-to-reference ratio it clamps reference-unit sizes.
    /// </summary>
    private void ClampToScreen(ref Vector3[] corners, float scale = 1)
    {
        for (int i = 0; i < 4; ++i)
        {
            corners[i].x = Mathf.Clamp(corners[i].x, 0, scale * Screen.width);
            corners[i].y = Mathf.Clamp(corners[i].y, 0, scale * Screen.height);
        }
    }

    private void UpdateMask()
    {
        var referenceRes = scaler.referenceResolution;
        // Converts screen pixels to CanvasScaler reference units. For example, a reference width
        // of 1920 on a 960-pixel-wide screen gives a ratio of 2, so a corner at x = 300 px becomes
        // a width of 600.
        float ratio = referenceRes.x / Screen.width;
        for (int i = 0; i < targetCorners.Length; ++i)
        {
            Vector2 screen = RectTransformUtility.WorldToScreenPoint(targetCamera, targetCorners[i]);
            // Maps each corner into this panel's plane with no camera, so targetCorners ends up in
            // this panel's screen-space position units.
            RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform)myRect, screen, null, out targetCorners[i]);

            // For height dimensions etc
            scaledTargetCorners[i] = new Vector3(targetCorners[i].x * ratio, targetCorners[i].y * ratio, targetCorners[i].z);
        }

        ClampToScreen(ref targetCorners);
        ClampToScreen(ref scaledTargetCorners, ratio);

        // Covers from the left edge to the target's right edge, above its top. Each piece is
        // placed at its lower-left corner, so the sizes line up only if the pieces pivot there.
        topLeft.sizeDelta = new Vector2(scaledTargetCorners[2].x, referenceRes.y - scaledTargetCorners[2].y);
        topLeft.position = new Vector3(0.0f, targetCorners[2].y, 0.0f);

        // Covers the strip right of the target, from its bottom edge up to the top of the screen.
        topRight.sizeDelta = new Vector2(referenceRes.x - scaledTargetCorners[3].x, referenceRes.y - scaledTargetCorners[3].y);
        topRight.position = new Vector3(targetCorners[3].x, targetCorners[3].y, 0.0f);

        // Covers the area below the target, from its left edge to the right side of the screen.
        bottomRight.sizeDelta = new Vector2(referenceRes.x - scaledTargetCorners[0].x, scaledTargetCorners[0].y);
        bottomRight.position = new Vector3(targetCorners[0].x, 0.0f, 0.0f);

        // Covers the strip left of the target, from the bottom of the screen up to the target's
        // top edge, which closes the pinwheel.
        bottomLeft.sizeDelta = new Vector2(scaledTargetCorners[1].x, scaledTargetCorners[1].y);
        bottomLeft.position = new Vector3(0.0f, 0.0f, 0.0f);
    }

    private void MaskAll()
    {
        targetId = null;
        target = null;
        
        // Only bottomLeft is resized, to the full reference resolution. The other three pieces
        // keep their last sizes.
        bottomLeft.sizeDelta = scaler.referenceResolution;
        bottomLeft.position = new Vector3(0.0f, 0.0f, 0.0f);
    }

    public bool ToggleVisible()
    {
        // visible starts false, so the first call sets the pieces to half alpha.
        visible = !visible;
        
        SetImageAlpha(topLeft, visible ? 0.5f : 0.0f);
        SetImageAlpha(topRight, visible ? 0.5f : 0.0f);
        SetImageAlpha(bottomRight, visible ? 0.5f : 0.0f);
        SetImageAlpha(bottomLeft, visible ? 0.5f : 0.0f);

        return visible;
    }

    private void SetImageAlpha(RectTransform obj, float alpha)
    {
        var img = obj.GetComponent<UnityEngine.UI.Image>();
        img.color = new Color(img.color.r, img.color.g, img.color.b, alpha);
    }
}
