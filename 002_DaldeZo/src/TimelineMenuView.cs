/*
 * Pause menu for the current timeline. Setting pause pauses or resumes the timeline through
 * TimelineManager. The menu and resume buttons set it, then animate the canvas group to match it.
 * Awake sets the group's status with false. Rewinding animates the group with false but leaves the
 * pause flag unchanged.
 */
using UnityEngine;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Timeline;
using LightKit.UI;

public class TimelineMenuView : MonoBehaviour
{
	bool _pause = false;
	public bool pause
	{
		get => _pause;
		set
		{
			_pause = value;
			if (_pause)
			{
				TimelineManager.Instance.PauseCurrentTimeline();
			}
			else
			{
				TimelineManager.Instance.ResumeCurrentTimeline();
			}
		}
	}

	public CanvasGroup menuCanvasGroup;

	void Awake()
	{
		menuCanvasGroup.SetStatus(false);
	}

	public void OnClickMenuBtn()
	{
		pause = true;
		menuCanvasGroup.SetStatusAnim(pause);
	}

	public void OnClickResumeBtn()
	{
		pause = false;
		menuCanvasGroup.SetStatusAnim(pause);
	}

	public void OnClickCloseBtn()
	{
		TimelineManager.Instance.CloseCurrentTimeLine();
	}

	public void OnClickRewindBtn()
	{
		TimelineManager.Instance.RewindTimeline();
		menuCanvasGroup.SetStatusAnim(false);
	}
}
