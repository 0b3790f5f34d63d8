using UnityEngine;

/**
* 视角自适应
* */
[ExecuteInEditMode]
public class CameraFit : MonoBehaviour
{
    // 摄像机镜头对象
    private Camera camera;
    // 屏幕当前分辨率
    private Vector2 screenResolution;
    // 设计渲染分辨率
    private Vector2 designRes = new Vector2(1920, 1080);
    // 默认大小
    private float defaultSize = 5;
    void Start()
    {
        // ExecuteInEditMode makes this run in the editor too, so the size changes outside play
        // mode.
        camera = GetComponent<Camera>();
        // 获取屏幕宽高的尺寸
        screenResolution = new Vector2(Screen.width, Screen.height);
        // 开启自动调整焦距
        CameraFitResolution();
    }

    /// <summary>
    /// Size follows the aspect ratio, keeping the design's visible width: 5 at 16:9 (1920x1080 or
    /// 3840x2160), 6.67 at 4:3.
    /// </summary>
    private void CameraFitResolution()
    {
        // 没有找到摄像机抛出错误
        if (camera == null)
        {
            Debug.LogError("找不到摄像机");
            return;
        }
        
        // 计算比例
        var size = (defaultSize * designRes.x * screenResolution.y) / (designRes.y * screenResolution.x);
        // 设置摄像机焦距
        camera.orthographicSize = size;
    }
    /// <summary>
    /// A width or height change triggers a refit.
    /// </summary>
    void Update()
    {
        // 如果屏幕宽高有更新,则重新调整焦距
        if (Screen.width != screenResolution.x || Screen.height != screenResolution.y)
        {
            screenResolution = new Vector2(Screen.width, Screen.height);
            CameraFitResolution();
        }
    }

}
