/*
 * Animates a transform's local scale from its current value toward Target, then back to Revert,
 * over one duration. It stays disabled until Activate is called.
 */
using UnityEngine;

public class ScaleAndRevert : MonoBehaviour
{
    public Vector3 Target;
    public Vector3 Revert;

    private float mTime = 0;
    private float mDuration = 0;
    private Vector3 mStart = Vector3.zero;
    private Transform mTransform;

    private void Awake()
    {
        mTransform = transform;
        enabled = false;
    }

    public void Activate(Vector3 target, float duration, Vector3 revert)
    {
        mTime = 0;
        mDuration = duration;
        mStart = mTransform.localScale;
        this.Target = target;
        this.Revert = revert;
        enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        // The first 70% of the time goes to Target and the rest to Revert. With a duration of 1,
        // at 0.35 s the scale is halfway to Target, and at 0.85 s it is halfway from Target to
        // Revert.
        float ratio = mTime / mDuration;
        float RevertRatio = 0.7f;
        if (ratio <= RevertRatio)
        {
            mTransform.localScale = Vector3.Slerp(mStart, Target, ratio / RevertRatio);
        }
        else
        {
            mTransform.localScale = Vector3.Slerp(Target, Revert, (ratio - RevertRatio) / (1 - RevertRatio));
        }
        mTime += Time.deltaTime;
        // Once the time runs out, the scale is snapped to exactly Revert so the last frame's step
        // cannot leave it short.
        if (ratio >= 1)
        {
            mTransform.localScale = Revert;
            enabled = false;
        }
    }
}
