/*
 * Relays Unity's per-frame, fixed-step and application lifecycle messages to settable delegates,
 * so code that is not a component can hook into the game loop by attaching handlers. Init caps the
 * target frame rate at 60, and Quit ends the player.
 */
using System;
using UnityEngine;
namespace DaldeZo.VelsaTec.Common.Manager
{
    public  class GameLoop : MonoSingleton<GameLoop>
    {
        public void Init()
        {
            Application.targetFrameRate = 60;
        }
        
        #region 委托
        
        /// <summary>
        /// Each delegate is invoked only when non-null. Adding a handler with += keeps the earlier
        /// ones, while assigning with = replaces all of them.
        /// </summary>
        public Action updateAct { get; set; }
        public Action fixedUpdateAct { get; set; }
        public Action lateUpdateAct { get; set; }
        public Action<bool> appFocus { get; set;}
        public Action<bool> appPause { get; set;}
        public Action appExit { get; set;}

        #endregion
        
        #region Unity周期性函数
        
        private void Update()
        {
            updateAct?.Invoke();
        }
        private void FixedUpdate()
        {
            fixedUpdateAct?.Invoke();
        }
        private void LateUpdate()
        {
            lateUpdateAct?.Invoke();
        }
        private void OnApplicationFocus(bool hasFocus)
        {
            appFocus?.Invoke(hasFocus);
        }
        private void OnApplicationPause(bool pauseStatus)
        {
            appPause?.Invoke(pauseStatus);
        }
        private void OnApplicationQuit()
        {
            appExit?.Invoke();
        }
        #endregion

        public void Quit()
        {
            Application.Quit();
        }

    }
}
