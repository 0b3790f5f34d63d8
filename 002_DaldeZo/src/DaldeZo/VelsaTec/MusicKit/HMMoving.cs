/*
 * Moves notes using HMTimer's per-object delta time instead of the base class's own movement.
 * Awake and OnEnable are emptied so the base setup does not run.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using MoreMountains.InfiniteRunnerEngine;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
	public class HMMoving : MovingObject
	{
		protected HMNoteInfo noteInfo;

		protected override void Awake()
		{

		}

		protected override void OnEnable()
		{

		}

		/// <summary>
		/// Moves the note ahead by Speed × timeOffset along Direction. For example, speed 2 and an
		/// offset of 0.5 moves it 1 unit.
		/// </summary>
		public virtual void SetNoteInfo(HMNoteInfo noteInfo, float timeOffset)
		{
			this.noteInfo = noteInfo;
			Singleton<HMTimer>.Instance.DeltaTime(this);
			_movement = Direction * Speed * timeOffset;
			transform.position += _movement;
		}

		public override void Move()
		{
			// Uses HMTimer's delta for this object, so pausing that timer stops the note.
			_movement = Direction * Speed * Singleton<HMTimer>.Instance.DeltaTime(this);
			transform.position += _movement;
		}
	}
}
