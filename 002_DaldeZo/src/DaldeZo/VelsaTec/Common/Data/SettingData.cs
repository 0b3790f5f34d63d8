/*
 * Returns the fixed design resolution for the screen orientation: 1920 by 1080 when isLandScape is
 * true, 1080 by 1920 otherwise.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace DaldeZo.VelsaTec.Common.Data
{
    public class SettingData
    {
        //设计分辨率
        private Vector2 landScapeDesignRes = new Vector2(1920, 1080);

        private Vector2 portraitDesignRes = new Vector2(1080, 1920);
        
        //屏幕分辨率
        public Vector2 GetResolution(bool isLandScape)
        {
            if (isLandScape)
            {
                return this.landScapeDesignRes;
            }
            else
            {
                return this.portraitDesignRes;
            }
        }
    }
}
