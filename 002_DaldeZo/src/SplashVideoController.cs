/*
 * Plays the splash video once it is prepared and starts the login flow when it ends. The renderer
 * stays hidden until preparation completes. At the end, the callback given to Init runs if one was
 * set, then a new SplashController is built.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Video;


public class SplashVideoController : MonoBehaviour
{

	public SpriteRenderer render;
	public VideoPlayer player;

	UnityEvent onFinish;
	void Awake()
	{
		render.enabled = false;
		player.prepareCompleted += Player_prepareCompleted;
		player.loopPointReached += Player_loopPointReached;
		player.Prepare();
	}

	private void Player_loopPointReached(VideoPlayer source)
	{
		if (onFinish != null)
			onFinish.Invoke();
		new SplashController();
	}

	private void Player_prepareCompleted(VideoPlayer source)
	{
		render.enabled = true;
		player.Play();
	}

	public void Init(UnityEvent act)
	{
		onFinish = act;
	}
}
