/*
 * Overlays playback controls on a VideoPlayer supplied through Domain: a skip button, a seek
 * slider and a content panel toggled by touch. OnShow resets the slider and works out the video
 * length when Domain.duration is not positive. OnUpdate then moves the slider to time/duration
 * each frame. Dragging sets isPointerOnSlider, which pauses that sync and value-change seeking
 * until OnSliderPointUp has seeked and the player has caught up. The value-change listener added
 * in OnShow is removed in OnHideOver, which also clears the domain.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using   DaldeZo.VelsaTec.Common.Manager;
using   DaldeZo.VelsaTec.Logs;
using   DaldeZo.VelsaTec.Model;
using   LightKit.UI;

namespace DaldeZo.VelsaTec.UI
{
	///文件路径
	[ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_VideoControllView/HMView_VideoControllView.prefab")]
	public class HMView_VideoControllView : ViewBase
	{
		public Button skipBtn;
		public CanvasGroup contentCanvasGroup;
		public Slider timeSlider;

		/// <summary>
		/// Looks the rect up by path on every access.
		/// </summary>
		public override RectTransform SafeRect => transform.Find("Panel/SafeArea").GetComponent<RectTransform>();
		
		
		#region Data

		private Domain domain;

		private bool isPointerOnSlider;

		#endregion

		#region override

		protected override void OnAwake(object data)
		{
			SafeRect.NotchUISafeAreaSize();
			
			skipBtn.AddListener(OnClickSkipBtn);
		}

		protected override async void OnShow(object data)
		{
			isPointerOnSlider = false;
			timeSlider.value = 0f;
			contentCanvasGroup.SetStatus(false);
			timeSlider.onValueChanged.AddListener(OnSliderValueChanged);
			if (data is Domain domain)
			{
				this.domain = domain;
			}
			else
			{
				this.domain = null;
			}

			// The length comes from the clip when one is set, otherwise from frameCount /
			// frameRate; for example, 3000 frames at 30 fps gives 100 seconds.
			if (this.domain != null && this.domain.duration <= 0 && this.domain.videoPlayer != null)
			{
				if(this.domain.videoPlayer.clip != null)
				{
					this.domain.duration = this.domain.videoPlayer.length;
				}
				else
				{
					var total_seconds = this.domain.videoPlayer.frameCount / this.domain.videoPlayer.frameRate;
					var ts = TimeSpan.FromSeconds(total_seconds);
					this.domain.duration = ts.TotalSeconds;
				}
			}
			if (this.domain != null)
			{
				Log.Error(this.domain.duration);
			}
		}

		#endregion

		#region Button点击事件
		private void OnClickSkipBtn()
		{
			if (this.domain != null && this.domain.videoPlayer != null)
			{
				this.domain.videoPlayer.Stop();
			}
		}

		public void OnTouchDown()
		{
			// blocksRaycasts serves as the panel's current shown state, so each touch flips it.
			var status = !contentCanvasGroup.blocksRaycasts;
			contentCanvasGroup.SetStatus(status);
		}
		

		private void OnSliderValueChanged(float value)
		{
			if (isPointerOnSlider)
				return;
			if (domain != null && this.domain.videoPlayer != null)
			{
				// Seeks in proportion to the slider; for example, a duration of 120 and a value of
				// 0.25 seek to 30 seconds.
				this.domain.videoPlayer.time = this.domain.duration * value;
			}
		}

		public void OnSliderPointDown(BaseEventData data)
		{
			isPointerOnSlider = true;
		}

		public async void OnSliderPointUp(BaseEventData data)
		{
			if (domain != null && this.domain.videoPlayer != null)
			{
				var targetTime = this.domain.duration * timeSlider.value;
				
				// The direction picks the wait condition: the loops below poll each frame until
				// the player's reported time has passed the target (forward) or dropped to it
				// (backward), so OnUpdate does not pull the slider back to the old position.
				var isSeekingForward = targetTime > this.domain.videoPlayer.time;
				this.domain.videoPlayer.time = targetTime;
				if (isSeekingForward)
				{
					while (domain != null && this.domain.videoPlayer != null && this.domain.videoPlayer.time <= targetTime)
					{
						await Awaiters.NextFrame;
					}
				}
				else
				{
					while (domain != null && this.domain.videoPlayer != null && this.domain.videoPlayer.time > targetTime)
					{
						await Awaiters.NextFrame;
					}
				}
				// With no domain or player, the flag is not cleared here and stays set until the
				// next OnShow.
				isPointerOnSlider = false;
			}
		}

		protected override void OnUpdate()
		{
			if (isPointerOnSlider)
				return;
			
			if (domain != null && this.domain.videoPlayer != null)
			{
				var value = this.domain.videoPlayer.time / this.domain.duration;
				// The value is set without notify so this update does not fire
				// OnSliderValueChanged and seek again.
				timeSlider.SetValueWithoutNotify((float)value);
			}
		}

		protected override void OnHideOver()
		{
			base.OnHideOver();
			timeSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
			contentCanvasGroup.SetStatus(false);
			domain = null;
		}
		#endregion

		protected override void GetTrackInfo(TrackEventActionTypeEnum typeEnum , ref TrackEventInfo info , long lastTime)
		{
			base.GetTrackInfo(typeEnum , ref info , lastTime);
			if (domain.info != null)
			{
				// The ids are read through info.section.lesson.unit, so that chain must be
				// non-null whenever info is set.
				var courseId = string.Format("CourseId={0}", domain.info.courseId);
				var unitId = string.Format("UnitId={0}", domain.info.section.lesson.unit.unitId);
				var lessionId = string.Format("LessonId={0}", domain.info.section.lesson.lessonId);

				if (typeEnum == TrackEventActionTypeEnum.show)
				{
					// The show event begins the detail text with these ids; other events append
					// them after an ampersand.
					info.detail += courseId + "&" + unitId + "&" + lessionId;
				}
				else
				{
					info.detail += "&" + courseId + "&" + unitId + "&" + lessionId;
				}
			}
		}

		public class Domain
		{
			
			
			public VideoPlayer videoPlayer;

			public ActivityInfo info;
			
			/// <summary>
			/// A value of -1 marks the length as unknown, so OnShow works it out from the player.
			/// </summary>
			public double duration = -1;
		}


	}
}
