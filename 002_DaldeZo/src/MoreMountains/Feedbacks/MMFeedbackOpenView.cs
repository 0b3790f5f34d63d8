/*
 * Hides every view named in CloseViews, then shows every view named in OpenViews, through
 * UIManager.
 */
using System.Collections.Generic;
using LightKit.UI;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [FeedbackPath("UI/Close Open UIView")]
    [FeedbackHelp("用来关闭和打开UI面板 注意:必须是继承ViewBase的UIView")]
    public class MMFeedbackOpenView : MMFeedback
    {
        [Header("需要关闭的UI")]
        public List<string> CloseViews;

        [Header("需要打开的UI")]
        public List<string> OpenViews;


        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {
            // Closing runs before opening, so a name in both lists ends up shown. Both lists must
            // be assigned; an empty list does nothing.
            CloseView();
            OpenView();
        }
        void CloseView()
        {
            for (int i = 0; i < CloseViews.Count; i++)
            {
                UIManager.Hide(CloseViews[i]);
            }
        }
        void OpenView()
        {
            for (int i = 0; i < OpenViews.Count; i++)
            {
                UIManager.Show(OpenViews[i]);
            }
        }

    }
}
