/*
 * Sets the attached camera's orthographic size once on Awake from the height-to-width ratio. The
 * size is shifted linearly away from a 16:9 or 4:3 anchor value.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraAutoSize : MonoBehaviour {
    public float DevCameraSize = 4.5f ;
    public float DevTargetCameraSize = 4.1f ;
    public float PadDevCameraSize = 6f;
    public float PadDevTargetCameraSize = 5.5f;
    Camera camera ;

    void Awake()
    {
        camera = GetComponent<Camera>();
        ResolutionFit();
    }

    void ResolutionFit()
    {
        float wid  = 1f * Screen.height/Screen.width; 

        if (wid < 0.6f)
        {
           float w = 0.5625f;
           camera.orthographicSize = DevCameraSize;
           float newWid = w - wid;
            // At 2:1 the ratio is 0.5, so 0.0625 × 10 × 0.4 = 0.25 and the size becomes 4.25.
            // Exactly 16:9 keeps 4.5.
            newWid *= 10 *(DevCameraSize - DevTargetCameraSize);
            camera.orthographicSize -= newWid;
        }
        else
        {
            float w = 0.75f;
            camera.orthographicSize = PadDevCameraSize;
            float newWid = w - wid;
            newWid *= 7.7f * (PadDevCameraSize - PadDevTargetCameraSize);
            camera.orthographicSize -= newWid;
        }
    }

}
