/*
 * Sets the attached camera's orthographic size once on Awake from the width-to-height ratio. A
 * linear correction is added around a 6/13 phone anchor or a 3/4 tablet anchor, so narrower
 * screens get a larger size.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraAutoSizePortrait : MonoBehaviour {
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
        float wid  = 1f *Screen.width/Screen.height; 
        Debug.Log(string.Format("ResolutionFit  neww{0}",wid));
        if (wid < 0.6f)
        {
            camera.orthographicSize = DevCameraSize;          
            float newWid = 6f/13f - wid;
            // At 9:16 the ratio is 0.5625, so (0.4615 − 0.5625) × 0.4 × 10 ≈ −0.40 and the size
            // ends near 4.10. A ratio of exactly 6/13 keeps 4.5.
            newWid *= Mathf.Abs( DevCameraSize - DevTargetCameraSize )* 10 ;
            camera.orthographicSize += newWid;
        }
        else
        {
            float w = 0.75f;
            camera.orthographicSize = PadDevCameraSize;
            float newWid = w - wid;
            newWid *= Mathf.Abs( PadDevCameraSize - PadDevTargetCameraSize)* 10;
            camera.orthographicSize += newWid;
        }
    }

}
