/*
 * Plays sprite frame animations on an Image or a SpriteRenderer. Awake caches both components.
 * Init runs once from Start or PlayDefault; it groups animateSprite entries into named frame
 * lists, and then PlayAnimation picks a list and restarts it. Update waits 1/(curve value ×
 * framerate) seconds after the last frame change and then lets DoUpdate advance one frame.
 * DoUpdate raises FinishEvent when it steps past either end, and without loop it stops there.
 * Pause and Stop only disable the component, which halts Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FrameAnimator : MonoBehaviour {
	[SerializeField]
	private bool playWhenStart = true;
	private Image image;
	private SpriteRenderer spriteRenderer;
	private List<Sprite> frames = new List<Sprite> ();

	// 帧率（每秒显示的帧的数量）
	[SerializeField]
	private float framerate = 20;
	[SerializeField]
	private bool ignoreTimeScale = true;
	[SerializeField]
	private bool loop = true;
	[SerializeField]
	private List<string> AnimationNames = new List<string> ();
	/// <summary>
	/// Maps each animation name to its frames. When AnimationNames is empty, a single empty-string
	/// key holds every sprite.
	/// </summary>
	[SerializeField]
	private Dictionary<string,List<Sprite>> AnimationFrames = new  Dictionary<string, List<Sprite>>();
	// 动画展开式插值曲线
	// 可以在编辑器里编辑哦
	[SerializeField]
	private AnimationCurve curve = new AnimationCurve (new Keyframe[] {
		new Keyframe (0, 1),
		new Keyframe (1, 1)
	});

	private int currentFrameIndex;
	// 时间轴上的位置
	private float timer;

	/// <summary>
	/// Keeps Init from rebuilding the frame map when both Start and PlayDefault run.
	/// </summary>
	private bool inited;

	/// <summary>
	/// Only its sign is read, in DoUpdate, to choose the step direction of +1 or −1.
	/// </summary>
	private float currentFramerate = 20;

	[SerializeField]
	private string defaultAnim = ""; 
	private string currentAnim = "";
	[SerializeField]
	private Sprite[] animateSprite;

	[SerializeField]
	private bool hideAfterFinish = true; 
	public event System.Action FinishEvent;

	/// <summary>
	/// An unknown name logs an error and leaves the previous frames and currentAnim in place.
	/// </summary>
	private void LoadCurrentFrames (string anim){
			if (!AnimationFrames.ContainsKey (anim)) {
				Debug.LogError ("No animation sprite set : " + anim + ", object:" + name);
				return;
			}
			currentAnim = anim;
			frames = AnimationFrames [anim];
	}


	private void PlayAnimation (string anim){
		spriteRenderer.enabled = true;
		LoadCurrentFrames (anim);
		Replay ();
	}

	//设置currentFrameIndex
	public void Reset () { 
		// A negative framerate starts at the last frame and any other value at the first; with no
		// frames loaded this gives −1 or 0.
		currentFrameIndex = (framerate < 0 ? frames.Count - 1 : 0);
	}

	// 重新播放动画
	public void Replay ()
	{
		Reset ();
		Play ();
	}

	public float Framerate {
		get {
			return framerate;
		}
		set {
			framerate = value;
		}
	}

	public bool IgnoreTimeScale {
		get {
			return ignoreTimeScale;
		}
		set {
			ignoreTimeScale = value;
		}
	}

	public bool Loop {
		get {
			return loop;
		}
		set {
			loop = value;
		}
	}


	public void Play ()
	{
		if (!gameObject.activeSelf) {
			gameObject.SetActive (true);
		}

		enabled = true;
		if (spriteRenderer != null) {
			spriteRenderer.enabled = true;
		}
	}
		
	public void Pause ()
	{
		enabled = false;
	}


	public void Stop ()
	{
		Pause ();
		Reset ();
	}

	IEnumerator RandomAnim ()
	{
		while (true) {
			yield return new WaitForSeconds (UnityEngine.Random.Range (2f, 5f));
			if (AnimationNames.Count > 0) {
				PlayAnimation (AnimationNames [UnityEngine.Random.Range (0, AnimationNames.Count)]);
			}
		}
	}

	void Awake ()
	{
		image = GetComponent<Image> ();
		spriteRenderer = GetComponent<SpriteRenderer> ();
	}

	void Start ()
	{
		Init ();
		if (playWhenStart) {
			PlayAnimation (defaultAnim);
		}
	}

	void Init ()
	{
		if (inited) {
			return;
		}
		inited = true;
		// The renderer stays hidden until PlayAnimation or Play switches it back on.
		spriteRenderer.enabled = false;
		LoadAnimationFrames ();
		LoadCurrentFrames (defaultAnim);
	}

	public void PlayDefault ()
	{
		Init ();
		PlayAnimation (defaultAnim);
	}

	void LoadAnimationFrames (){
		Sprite[] allSprites = animateSprite;
		// With no sprites the map stays empty, so any later LoadCurrentFrames call logs an error.
		if (allSprites == null || allSprites.Length == 0) {		
			return;
		}
		// Dictionary.Add throws on a repeated key, so the entries of AnimationNames must be
		// distinct.
		if (AnimationNames.Count > 0) {
			for (int i = 0; i < AnimationNames.Count; i++) {
				var animName = AnimationNames [i];
				AnimationFrames.Add (animName, new List<Sprite> ());
			}
		} else {
			AnimationFrames.Add ("", new List<Sprite> ());
		}
		// A sprite joins every animation whose name is a substring of its own name. With "run" and
		// "run_fast", the sprite "run_fast_01" lands in both lists, and frame order follows
		// animateSprite.
		for (int i = 0; i < allSprites.Length; i++) {		
			var allName = allSprites [i].name;
			if (AnimationNames.Count > 0) {
				for (int j = 0; j < AnimationNames.Count; j++) {
					if (allName.Contains (AnimationNames [j])) {						
						AnimationFrames [AnimationNames [j]].Add (allSprites [i]);
					}
				}
			} else {
				AnimationFrames [""].Add (allSprites [i]);
			}
		}		
	}

	void Update ()
	{		
		// With nothing to show, both the component and the renderer switch off until Play is
		// called again.
		if (frames == null || frames.Count == 0) {
			enabled = false;
			spriteRenderer.enabled = false;
			return;
		}
		// The curve is sampled at progress through the list and scales the rate. At index 5 of 10
		// it is sampled at 0.5, the default curve gives 1, and framerate 20 means one frame every
		// 0.05 s.
		float t = curve.Evaluate ((float)currentFrameIndex / (float)frames.Count);
		var frameT = t * framerate;
		// A zero rate would divide by zero below, so the current frame simply holds.
		if (frameT == 0f) {
			return;
		} 
		float currentTimer = ignoreTimeScale ? Time.unscaledTime : Time.time;		
		float offset = Mathf.Abs (1 / frameT);
		// At most one frame advances per Update, so rates above the display rate play slower than
		// set.
		if (currentTimer - timer > offset) {
			DoUpdate ();
		}
	}

	public void Hide ()
	{
		spriteRenderer.enabled = false;		
		enabled = false;
	}

	void DoUpdate ()
	{
		int index = currentFrameIndex + (int)Mathf.Sign (currentFramerate);
		// When looping, FinishEvent fires on every pass past the end, and an index equal to the
		// count wraps to 0 through the modulo that follows.
		if (index < 0 || index >= frames.Count) {
			if (FinishEvent != null) {
				FinishEvent ();
			}
			if (!loop) {	
				// The clamp leaves a valid index for a later Play. The renderer stays visible only
				// when hideAfterFinish is false.
				currentFrameIndex = Mathf.Clamp (currentFrameIndex, 0, (frames.Count - 1));
				enabled = false;

				spriteRenderer.enabled = hideAfterFinish ? false : true;
				return;
			}
		}
		//index为播放下一帧
		currentFrameIndex = index % frames.Count;
		//把currentFrameIndex的sprite设为image或spriteRenderer的sprite

		if (image != null) {
			image.sprite = frames [currentFrameIndex];
		} 
		else if (spriteRenderer != null) {
			spriteRenderer.sprite = frames [currentFrameIndex];
		}		
		// Stamping the time here measures the next wait from this frame change.
		timer = ignoreTimeScale ? Time.unscaledTime : Time.time;
	}
}
