/*
 * Fits the attached orthographic camera on Awake so that its visible width equals vaildWidth.
 */
using UnityEngine;

public class CameraAdapter : MonoBehaviour
{
    // 可见宽度
    public float vaildWidth;    
    void Awake()
    {
        Adaptation();
    }
    void Adaptation()
    {
        // 当前分辨率的宽高比
        float scale = (float)Screen.width / (float)Screen.height;
        // 计算摄像机适配屏幕后要显示可见宽度必须的orthographicSize值
        float orthographicSize = vaildWidth / scale / 2;
        GetComponent<Camera>().orthographicSize = orthographicSize;
    }
}
