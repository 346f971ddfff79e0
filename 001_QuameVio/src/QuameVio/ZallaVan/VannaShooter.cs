/*
 * Drives the host character's skeletal animation during bubble shooting. It spawns the bone
 * animation under a placement transform and finds the hand bone that shot bubbles ride on. A
 * "Fire" user trigger from the animation is turned into FireEvent. Throw, idle, start and clap
 * clips play at once, while win-idle, segment clear, lose and letter reactions go into a FIFO
 * queue. Update drains that queue whenever the current clip ends or an idle is running, and falls
 * back to idle otherwise. While time is nearly paused and useUnscaledTIme is set, clip speeds are
 * scaled up so the character keeps moving, then restored afterwards.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

namespace QuameVio.ZallaVan {
public class VannaShooter : MonoBehaviour {
    // Events ==============================================

    public event Action FireEvent;

    // Components ==============================================

    public bool isWorried { get; set; }
    /// <summary>
    /// Picks the throw clip; right, or any value other than left and middle, uses the right-hand
    /// clip.
    /// </summary>
    public Direction direction { get; set; }
    public Transform vannasHand { get; private set; }

    public enum Direction
    {
        left,
        middle,
        right
    }

    // External Components ==============================================

    public bool useUnscaledTIme;
    [SerializeField]
    private string vannasHandName;
    [SerializeField]
    private BoneAnimation boneAnimationPrefab;
    [SerializeField]
    private Transform animationPlacement;
    
    // Animation Clips ==============================================

    [SerializeField]
    private string idleClipName = "idle";
    [SerializeField]
    private string worriedIdleClipName = "endangered_idle";
    [SerializeField]
    private string throwLeftNormalClipName = "throw_left";
    [SerializeField]
    private string throwMiddleNormalClipName = "throw_middle";
    [SerializeField]
    private string throwRightNormalClipName = "throw_right";
    [SerializeField]
    private string throwLeftWorriedClipName = "throw_left_endangered";
    [SerializeField]
    private string throwMiddleWorriedClipName = "throw_center_endangered";
    [SerializeField]
    private string throwRightWorriedClipName = "throw_right_endangered";
    [SerializeField]
    private string segmentClearClipName = "Excited";
    [SerializeField]
    private string winClipName;
    [SerializeField]
    private string winIdleClipName = "WinIdle";
    [SerializeField]
    private List<string> loseClipNames;
    [SerializeField]
    private string loseIdleClipName = "Lose3_idle";
    [SerializeField]
    private string startLevelClipName = "level_start";
    [SerializeField]
    private string clapLoopClipName = string.Empty;
    [SerializeField]
    private string goodLetterClipName = string.Empty;
    [SerializeField]
    private string badLetterClipName = string.Empty;

    [SerializeField]
    private string sortingLayerName;

    [SerializeField]
    private int sortingOrder;

    // private class members ==============================================

    private BoneAnimation boneAnimation;
    /// <summary>
    /// When set, an ended clip with an empty queue does not fall back to idle, so the lose pose
    /// holds.
    /// </summary>
    private bool hasPlayedLoseAnimation = false;
    private List<string> animationQueue;
    /// <summary>
    /// Original speed of each animation state, recorded before slow-motion compensation so it can
    /// be put back exactly.
    /// </summary>
    private Dictionary<AnimationStateSM, float> savedAnimationSpeeds = new Dictionary<AnimationStateSM, float>();


    // MonoBehaviour ==============================================

    void Awake() {
        // The instance is parented under animationPlacement with its local transform reset, so it
        // takes that transform's position, rotation and scale.
        boneAnimation = Instantiate(boneAnimationPrefab);
        boneAnimation.gameObject.transform.parent = animationPlacement;
        boneAnimation.gameObject.transform.localPosition = Vector3.zero;
        boneAnimation.gameObject.transform.localRotation = Quaternion.identity;
        boneAnimation.gameObject.transform.localScale = Vector3.one;
        
        // Every child renderer gets the configured sorting order and this object's layer; the
        // sorting layer is changed only when a name is set.
        Renderer[] renderers = boneAnimation.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers) {
            if (!string.IsNullOrEmpty(sortingLayerName)) {
                r.sortingLayerName = sortingLayerName;
            }
            r.sortingOrder = sortingOrder;
            r.gameObject.layer = gameObject.layer;
        }
        
        animationQueue = new List<string>();
        
        
        // A null or empty list gets the default, so PlayLoseAnimation always has a clip.
        if (loseClipNames == null || loseClipNames.Count == 0)
        {
            loseClipNames = new List<string>();
            loseClipNames.Add("Lose");
        }


        // Null when no bone has that name, since the search then finds nothing.
        this.vannasHand = SearchHierarchyForBone(boneAnimation.transform, vannasHandName);

        // Registration lets the animation's "Fire" tag reach Trigger; OnDestroy removes it.
        boneAnimation.RegisterUserTriggerDelegate(Trigger);
    }

    void OnDestroy() {
        boneAnimation.UnregisterUserTriggerDelegate(Trigger);
    }


    // Private ==============================================

    void Trigger(UserTriggerEvent triggerEvent) {
        if (triggerEvent.tag == "Fire") {
            Fire();
        }
    }

    void Fire() {
        if (FireEvent != null) {
            FireEvent.Invoke();
        }
    }
    
    
    /// <summary>
    /// Depth-first search that checks the node before its children and returns the first match, so
    /// the shallowest, earliest-listed bone with the name wins.
    /// </summary>
    public Transform SearchHierarchyForBone(Transform current, string name) {
        if (current.name == name)
            return current;

        for (int i = 0; i < current.childCount; ++i) {
            Transform found = SearchHierarchyForBone(current.GetChild(i), name);
            if (found != null)
                return found;
        }

        return null;
    }


    // Public ==============================================

    public void PlayIdleAnimation() {
        hasPlayedLoseAnimation = false;
        string idleClipName = GetIdleClipName();

        boneAnimation.Play(idleClipName);
    }

    /// <summary>
    /// Stops the current clip and clears the queue after starting the throw, so reactions queued
    /// earlier do not play once the throw ends.
    /// </summary>
    public void PlayThrowAnimation() {
        boneAnimation.Stop();
        string throwClipName = GetThrowClipName();

        boneAnimation.Play(throwClipName);
        animationQueue.Clear();
    }

    public void PlayLevelStartAnimation() {
        boneAnimation.Play(startLevelClipName);
    }

    /// <summary>
    /// The win clip plays now and the win idle waits in the queue until it ends.
    /// </summary>
    public void PlayWinAnimation() {
        boneAnimation.Play(winClipName);

        AddAnimationToQueue(winIdleClipName);
    }

    public void PlaySegmentClearAnimation() {
        AddAnimationToQueue(segmentClearClipName);
    }

    /// <summary>
    /// Random.Range with integers excludes the upper bound, so with 3 names any index from 0 to 2
    /// can be picked.
    /// </summary>
    public void PlayLoseAnimation() {
        hasPlayedLoseAnimation = true;
        AddAnimationToQueue(loseClipNames[UnityEngine.Random.Range(0, loseClipNames.Count)]);

    }

    /// <summary>
    /// Skips queuing while the same reaction is already playing, so rapid letters do not pile up
    /// repeats; an already-queued copy is not checked.
    /// </summary>
    public void PlayGoodLetterAnimation () {
        if (!boneAnimation.IsPlaying(goodLetterClipName)) {
            AddAnimationToQueue(goodLetterClipName);
        }
    }

    public void PlayBadLetterAnimation () {
        if (!boneAnimation.IsPlaying(badLetterClipName)) {
            AddAnimationToQueue(badLetterClipName);
        }
    }

    public void PlayClappingLoop () {
        boneAnimation.Play(clapLoopClipName);
    }

    public bool IsIdling() {
        return boneAnimation.IsPlaying(idleClipName) || boneAnimation.IsPlaying(worriedIdleClipName);
    }

    public bool IsThrowing() {
        return boneAnimation.IsPlaying(throwLeftNormalClipName) || boneAnimation.IsPlaying(throwMiddleNormalClipName) || boneAnimation.IsPlaying(throwRightNormalClipName) || boneAnimation.IsPlaying(throwLeftWorriedClipName) || boneAnimation.IsPlaying(throwMiddleWorriedClipName) || boneAnimation.IsPlaying(throwRightWorriedClipName);
    }

    public bool HasQueuedAnimation() {
        return animationQueue.Count > 0;
    }

    public void StopCurrentAnimation() {
        boneAnimation.Stop();
    }

    private string GetIdleClipName() {
        string idleClipName;

        if (isWorried) {
            idleClipName = worriedIdleClipName;
        } else {
            idleClipName = this.idleClipName;
        }
            
        return idleClipName;
    }
    
    private string GetThrowClipName() {
        string throwClipName = throwMiddleNormalClipName;
        
        if (isWorried) {
            if (direction == Direction.left) {
                throwClipName = throwLeftWorriedClipName;
            } else if (direction == Direction.middle) {
                throwClipName = throwMiddleWorriedClipName;
            } else {
                throwClipName = throwRightWorriedClipName;
            }
        } else {
            if (direction == Direction.left) {
                throwClipName = throwLeftNormalClipName;
            } else if (direction == Direction.middle) {
                throwClipName = throwMiddleNormalClipName;
            } else {
                throwClipName = throwRightNormalClipName;
            }
        }

        return throwClipName;
    }
    
    private void AddAnimationToQueue(string clipName) {
        this.animationQueue.Add(clipName);
    }

    /// <summary>
    /// Plays and removes the oldest queued clip, returning false when the queue is empty.
    /// </summary>
    private bool PlayNextAnimationInQueue() {
        if (this.animationQueue.Count > 0) {
            boneAnimation.Play(this.animationQueue[0]);
            this.animationQueue.RemoveAt(0);
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// Only runs when the object has an Animation component. Each state's speed becomes 1 /
	/// timeScale, with timeScale clamped to at least 0.0001. At timeScale 0.005 the speed is 200,
	/// so the clip advances as if unscaled; at 0 it becomes 10000.
	/// </summary>
	private void NormalizeAnimationSpeed()
	{
		Animation anime = boneAnimation.GetComponent<Animation>();
		if (anime)
		{
			foreach(AnimationStateSM state in boneAnimation.mAnimationStates)
			{
				// Saving only the first time keeps the true original speed rather than an already
				// boosted one.
				if (!savedAnimationSpeeds.ContainsKey(state))
					savedAnimationSpeeds[state] = state.speed;
				state.speed = 1.0f / Mathf.Max(Time.timeScale, 0.0001f);
			}
		}
	}

	private void RestoreAnimationSpeed()
	{
		foreach (KeyValuePair<AnimationStateSM, float> saved in savedAnimationSpeeds)
			saved.Key.speed = saved.Value;
		savedAnimationSpeeds.Clear();
	}

    /// <summary>
    /// Compensation applies below timeScale 0.01 with useUnscaledTIme on; in any other case saved
    /// speeds are restored once.
    /// </summary>
    void Update() {
		if (Time.timeScale < 0.01f && useUnscaledTIme)
			NormalizeAnimationSpeed();
		else if (savedAnimationSpeeds.Count > 0)
			RestoreAnimationSpeed();
		
        // When nothing is playing, the next queued clip starts, or idle if the queue is empty and
        // no lose clip was queued. While idling, a queued clip replaces the idle at once.
        if (boneAnimation.isPlaying == false) {
            if (PlayNextAnimationInQueue() == false && !hasPlayedLoseAnimation) {
                PlayIdleAnimation();
            }
        } else if (IsIdling()) {
            bool didPlayNextAnimation = PlayNextAnimationInQueue();
            if (!didPlayNextAnimation) {
                PlayIdleAnimation();
            }
        }
    }
}
}
