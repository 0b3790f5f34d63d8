/*
 * Keeps free-mode state that outlives a single view: the chosen activity mode and the current
 * activity select view domain. Both are plain stored values with no checks. Each getter returns
 * whatever its setter last stored, or the type's default until then.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.UI;
using Spine.Unity;
using UnityEngine;

namespace DaldeZo.VelsaTec.Common.Data
{
    public class FreeModeData
    {
        /// <summary>
        /// Holds the enum's zero value until SetMode runs.
        /// </summary>
        private ActivityInfo.ActivityModeEnum currentMode;
        private HMView_FreeModeActivitySelectView.HMView_FreeModeActivitySelectViewDomain currentActivitySelectViewDomain;

        public void SetMode(ActivityInfo.ActivityModeEnum mode)
        {
            currentMode = mode;
        }

        public ActivityInfo.ActivityModeEnum GetMode()
        {
            return currentMode;
        }

        public HMView_FreeModeActivitySelectView.HMView_FreeModeActivitySelectViewDomain GetCurActivitySelectViewDomain()
        {
            return currentActivitySelectViewDomain;
        }

        public void SetCurActivitySelectViewDomain(HMView_FreeModeActivitySelectView.HMView_FreeModeActivitySelectViewDomain domain)
        {
            currentActivitySelectViewDomain = domain;
        }
    }
}
