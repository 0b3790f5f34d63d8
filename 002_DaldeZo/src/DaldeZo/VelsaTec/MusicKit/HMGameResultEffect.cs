/*
 * Two ways of showing a result marker. One turns the marker on again and hides it after 0.5
 * seconds using a coroutine. The other turns it on again and plays its MMFeedbacks, which are set
 * up once in Awake.
 */
using System.Collections;
using UnityEngine;
using MoreMountains.Feedbacks;

namespace DaldeZo.VelsaTec.MusicKit
{
	public class HMGameResultEffect : HMGameResult
	{
		private Coroutine dalayCoroutine;

		protected override void DoShow(GameObject go)
		{
			if (go == null)
			{
				return;
			}

			// Turning the object off and then on re-runs its OnEnable even when it was already
			// active.
			go.SetActive(false);
			go.SetActive(true);
			print("show effect");
			// Only one hide timer runs at a time, so a new result restarts the 0.5 s countdown.
			// ShowResult has already hidden the earlier marker.
			if (dalayCoroutine != null)
			{
				StopCoroutine(dalayCoroutine);
			}
			dalayCoroutine = StartCoroutine(DalayHide(go));
		}

		private IEnumerator DalayHide(GameObject go)
		{
			yield return new WaitForSeconds(0.5f);
			if (go != null)
			{
				go.SetActive(false);
			}
			// Clearing the field lets the next DoShow skip StopCoroutine.
			dalayCoroutine = null;
		}
	}

	public class HMGameResultFeedbacks : HMGameResult
	{
		protected override void Awake()
		{
			base.Awake();
			// Runs after base.Awake, so resultGos holds only assigned markers. Each marker's
			// feedbacks are initialised here once rather than on every show.
			foreach (var item in resultGos)
			{
				var feedbacks = item.GetComponent<MMFeedbacks>();
				if (feedbacks != null && feedbacks.Feedbacks != null)
				{
					feedbacks.Initialization();
					for (int i = 0; i < feedbacks.Feedbacks.Count; i++)
					{
						if (feedbacks.Feedbacks[i] is MMFeedbackParticles particleFB)
						{
							particleFB.needRestart = true;
						}
					}
				}
			}
		}
		protected override void DoShow(GameObject go)
		{
			if (go == null)
			{
				return;
			}

			go.SetActive(false);
			go.SetActive(true);
			// Markers without an MMFeedbacks component are still turned on but play nothing.
			var feedbacks = go.GetComponent<MMFeedbacks>();
			feedbacks?.PlayFeedbacks();
		}
	}
}
