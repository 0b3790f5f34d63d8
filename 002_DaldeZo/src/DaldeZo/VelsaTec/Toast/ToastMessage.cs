/*
 * Shows stacked toast messages. Show builds a persistent stage and an object pool on first use,
 * takes a pooled toast, and puts it at the front of a static list. Every Show restacks the whole
 * list by index, and each toast goes back to the pool after a fixed delay on its own async timer.
 * ToastHandler sizes each frame to its text one frame after layout and animates the toast to its
 * slot.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DaldeZo.VelsaTec.Toast
{
    public class Toast
    {
        private static string toastPath =
            "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMVIew_Toast/HMView_Toast.prefab";

        private static ObjectPoolData toastPool;
        private static Transform toastStage;
        private static Transform toastContent;

        private static float recycleTime = 2f; //提示气泡显示的时间

        private static List<ToastHandler> toastList = new List<ToastHandler>();


        private static void CreateToastPool()
        {
            // The stage survives scene loads, so toasts parented under Canvas/Content stay on
            // screen across scenes.
            GameObject stage = Object.Instantiate(Resources.Load<GameObject>("ToastStage"));
            Object.DontDestroyOnLoad(stage);
            toastStage = stage.transform;
            toastContent = toastStage.Find("Canvas/Content");
            toastPool = Singleton<ObjectPoolManager>.Instance.TryGetPool("Toast", toastPath, 0f, 10, 20);
        }

        public static void Show(object msg)
        {
            if (toastPool == null)
                CreateToastPool();
            GameObject toast = toastPool.GetObject();
            ToastHandler toastHandler = toast.GetComponent<ToastHandler>();
            toastHandler.InitToast(msg);
            toastHandler.transform.SetParent(toastContent);
            toastHandler.transform.localPosition = Vector3.zero;
            toastHandler.transform.localScale = Vector3.one;
            // The newest toast goes to index 0, so it takes slot 1 and every older toast moves up
            // one slot.
            toastList.Insert(0, toastHandler);
            ToastMove(0.2f);
            RecycleToast(toastHandler);
        }


        private static void ToastMove(float speed)
        {
            int count = toastList.Count;
            for (int i = 0; i < count; i++)
                toastList[i].Move(speed, i + 1);
        }

        private static async void RecycleToast(ToastHandler handler)
        {
            // Each toast leaves after recycleTime, however many are showing; the remaining toasts
            // keep their positions until the next Show restacks them.
            await Awaiters.Seconds(recycleTime);
            toastPool.Recycle(handler.gameObject);
            toastList.Remove(handler);
        }
    }

    public class ToastHandler : MonoBehaviour
    {
        public TextMeshProUGUI tip;
        public RectTransform frameRect;
        private Image frame;

        public void InitToast(object msg)
        {
            if (frame == null)
                frame = frameRect.GetComponent<Image>();
            frame.enabled = false;
            Log.Error(msg);
            tip.text = msg.ToString();
            StartCoroutine(SetWidth());
        }

        IEnumerator SetWidth()
        {
            RectTransform r = tip.GetComponent<RectTransform>();
            // 设置log输出 手机上继续输出
            Log.SetLoggable(true);

            LayoutRebuilder.ForceRebuildLayoutImmediate(r);
            yield return Awaiters.NextFrame;
            // 文本长度 + 边距
            float width = r.sizeDelta.x + 50;
            frameRect.sizeDelta = new Vector2(width, frameRect.sizeDelta.y);
            frame.enabled = true;
        }

        public void Move(float speed, int targetPos)
        {
            // Killing the current tween stops a half-finished move from fighting the new one when
            // toasts are added quickly.
            transform.DOKill();
            // Slot n sits at n × (frame height + 10); with a 60-high frame, slot 1 is at y = 70
            // and slot 2 at y = 140.
            transform.DOLocalMoveY(targetPos * (frameRect.sizeDelta.y + 10), speed);
        }
    }
}
