/*
 * Shakes the main camera: Shake makes CameraShake run every 0.01 s, adding a random offset within
 * shakeAmt to the camera position, and StopShaking cancels this after shakeTime seconds. The
 * offsets add onto the current position and are not undone afterwards.
 */
using UnityEngine;

public class CamShake : MonoBehaviour
{
    Camera mainCamera;
    public float shakeAmt = 0.3F;
    public float shakeTime = 0.5f;

	// Use this for initialization
	void Start () {
        mainCamera = Camera.main;
	}

    public void Shake()
    {
        InvokeRepeating("CameraShake", 0f, 0.01f);
        Invoke("StopShaking", shakeTime);

    }

        void CameraShake()
    {
        if(shakeAmt>0)
        {
            Vector3 camPosition = Random.insideUnitSphere * shakeAmt;
            Vector3 curPos = mainCamera.transform.position;

            curPos = curPos + camPosition;
            mainCamera.transform.position = curPos;
        }
    }

    void StopShaking()
    {
        CancelInvoke("CameraShake");
    }
}
