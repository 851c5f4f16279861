/*
 * Beam effect that draws a LineRenderer between source and destination in three timed phases.
 * Phase 0 extends the beam end from source to destination over speed seconds, then raises
 * OnBeginHit. Phase 1 holds the full beam for duration seconds, then raises OnEndHit. Phase 2
 * pulls the start toward the destination over speed seconds, then clears the targets, resets, and
 * raises OnFinished. Assigning both source and destination starts a shot.
 */
using UnityEngine;

public class Phaser : Projectile
{
    // Runtime
    LineRenderer lineRenderer;
    float timer;
    float fullTimer;
    int phase;

    [System.Serializable]
    public class MatAnim
    {
        public string parameterName;
        /// <summary>
        /// The default curve is flat at 0 from time 0 to 1.
        /// </summary>
        public AnimationCurve materialAnim = AnimationCurve.Linear(0f, 0f, 1f, 0f);
    }

    public MatAnim[] materialAnimations;

    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
    }

    void LateUpdate()
    {
        if (source == null || destination == null)
            return;

        // This covers the case where Awake found no LineRenderer.
        if (lineRenderer == null)
            lineRenderer = GetComponent<LineRenderer>();

        timer += Time.deltaTime;
        fullTimer += Time.deltaTime;

        for (int i = 0; i < materialAnimations.Length; i++)
        {
            // This is normalised time across the whole shot. For example, speed 0.2 and duration
            // 0.6 give a total of 1.0, so at 0.5 s each curve is evaluated at 0.5.
            float time = Mathf.Clamp01(fullTimer / (speed + speed + duration));

            MatAnim anim = materialAnimations[i];
            lineRenderer.material.SetFloat(anim.parameterName, anim.materialAnim.Evaluate(time));
        }

        // These are separate ifs rather than else-ifs, so a phase change runs the next phase's
        // code in the same frame with timer 0.
        if (phase == 0)
        {
            if (timer < speed)
            {
                float lerpTime = Mathf.Clamp01(timer / speed);

                if (lineRenderer != null)
                {
                    lineRenderer.SetPosition(0, source.position);
                    lineRenderer.SetPosition(1, Vector3.Lerp(source.position, destination.position, lerpTime));
                }
            }
            else
            {
                phase = 1;
                // timer is reset to 0, so any time past speed is dropped.
                timer = 0f;

                if (OnBeginHit != null)
                    OnBeginHit();
            }
        }

        if (phase == 1)
        {
            if (lineRenderer != null)
            {
                lineRenderer.SetPosition(0, source.position);
                lineRenderer.SetPosition(1, destination.position);
            }

            if (timer > duration)
            {
                phase = 2;
                timer = 0f;

                if (OnEndHit != null)
                    OnEndHit();
            }
        }

        if (phase == 2)
        {
            float lerpTime = Mathf.Clamp01(timer / speed);

            if (lineRenderer != null)
            {
                lineRenderer.SetPosition(0, Vector3.Lerp(source.position, destination.position, lerpTime));
                lineRenderer.SetPosition(1, destination.position);
            }

            if (timer > speed)
            {
                phase = 0;
                timer = 0f;
                fullTimer = 0f;

                // Clear
                source = null;
                destination = null;

                if (OnFinished != null)
                    OnFinished();
            }
        }
    }
}
