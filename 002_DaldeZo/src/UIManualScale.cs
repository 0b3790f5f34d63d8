/*
 * On enable, picks a uniform scale for this object from a list of reference resolutions. Entries
 * are checked in order. The first entry whose aspect ratio matches the screen within 0.001 sets
 * the x and y scale. Portrait entries are compared in screen portrait order and landscape entries
 * in landscape order. With no match, an entry of 2436x1125 is used if one exists and the last
 * computed ratio is above 2.0. Otherwise the scale is left unchanged, as it also is for an empty
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIManualScale : MonoBehaviour
{
    private void OnEnable()
    {
        bool bHave = false;
        float mindif = 10f;
        int iGem = -1;
        float tempRatio = 1f;
        for (int i = 0; i < scaleData.Count; i++)
        {
            int width = Screen.width;
            int height = Screen.height;

            // 横屏状态是长边大,小边高,竖屏状态 宽边小,高边大

            if (scaleData[i].width < scaleData[i].height)
            {
                width = Screen.width > Screen.height ? Screen.height : Screen.width;
                height = Screen.width > Screen.height ? Screen.width : Screen.height;
            }
            else
            {
                width = Screen.width < Screen.height ? Screen.height : Screen.width;
                height = Screen.width < Screen.height ? Screen.width : Screen.height;
            }

            if (scaleData[i].width == 2436 && scaleData[i].height == 1125)
            {
                iGem = i;
            }

            // This keeps the ratio as oriented for the last entry checked, so the fallback below
            // uses that entry's orientation.
            tempRatio = (float)width / height;
            float dif = Mathf.Abs((float)width / height - (float)scaleData[i].width / scaleData[i].height);
            if (dif < mindif)
            {
                mindif = dif;
            }

            if (dif < 0.001f)
            {
                gameObject.transform.localScale = new Vector3(scaleData[i].scale, scaleData[i].scale, 1.0f);
                bHave = true;
                break;
            }
        }

        if (!bHave)
        {
            // On a 2340x1080 screen, the ratio 2.1667 misses the 2436x1125 entry's 2.1653 by
            // 0.0014, so no exact match is found; because 2.1667 > 2.0, that entry's scale is
            // used.
            if (iGem != -1 && tempRatio > 2.0f)
            {
                gameObject.transform.localScale = new Vector3(scaleData[iGem].scale, scaleData[iGem].scale, 1.0f);
            }
        }
    }

    [SerializeField]
    private List<ManualScaleData> scaleData = new List<ManualScaleData>();

    [System.Serializable]
    public class ManualScaleData
    {
        public int width;
        public int height;
        public float scale;
    }
}
