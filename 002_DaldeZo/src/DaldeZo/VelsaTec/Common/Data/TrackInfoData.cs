/*
 * Decides whether a view counts for upload: every view name outside the fixed exclusion list does.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using System;
using System.Linq;
using DaldeZo.VelsaTec.MusicKit;
using UnityEngine;
using Debug = UnityEngine.Debug;
namespace DaldeZo.VelsaTec.Common.Data
{
    public class TrackInfoData
    {
        /*新的需求是要判断当前界面的View的名字是否包含在数组以外的其他类型。
        * 之前只需要判断这个界面的View的名字包含在数组中的类型即可*/
        private string[] notNeedUploadViewName =
        {
            "HMView_UIMask",
            "HMView_CycleLoading",
            "HMView_MonekGetUIItemAnim",
            "HMView_BottomBtns",
            "HMView_HakLoading",
            "HMView_MenuView",
            "HMView_SettlementView"
        };
        
        public bool IsNeedUpload(string viewName)
        {
            // LINQ Contains does an exact, case-sensitive match. Example: HMView_MenuView gives
            // false, while HMView_MenuView2 gives true.
            return !notNeedUploadViewName.Contains(viewName);
        }
    }
}
