/*
 * Each time it is enabled, scales the particle start size and speed by the orthographic size of
 * the deepest camera relative to baseCameraSize. An orthographic size of 10 with base 5 doubles
 * both values, giving a start size of 2 and a start speed of 10 with the defaults.
 */
using UnityEngine;

using Facebook.Unity;

public class ParticleSizeByCamera : MonoBehaviour
{
    public float baseCameraSize = 5;
    public float particleStartSize = 1;
    public float particleStartSpeed = 5;

    ParticleSystem emitter;

    void Awake()
    {
        emitter = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// A shared buffer, so only up to ten cameras are considered.
    /// </summary>
    static Camera[] cameras = new Camera[10];
    void OnEnable()
    {
        int numCamera = Camera.GetAllCameras(cameras);
        Camera camera;
        Camera dominantCam = null;
        float maxDepth = float.MinValue;
        for (int i = 0; i < numCamera; ++i)
        {
            camera = cameras[i];
            if (camera.depth > maxDepth)
            {
                dominantCam = camera;
                maxDepth = camera.depth;
            }
        }
        emitter.startSize = dominantCam.orthographicSize / baseCameraSize * particleStartSize;
        emitter.startSpeed = dominantCam.orthographicSize / baseCameraSize * particleStartSpeed;
    }
}
