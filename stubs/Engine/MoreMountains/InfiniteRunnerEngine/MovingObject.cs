// Stand-in of MoreMountains.InfiniteRunnerEngine.MovingObject: moves its GameObject along Direction at Speed every frame.
using System;
using UnityEngine;

namespace MoreMountains.InfiniteRunnerEngine
{
    public class MovingObject : MonoBehaviour
    {
        public float Speed;
        /// <summary>Added to Speed every second while the object moves.</summary>
        public float Acceleration;
        public Vector3 Direction = Vector3.left;

        [NonSerialized] protected Vector3 _movement;
        [NonSerialized] protected float _initialSpeed;

        protected virtual void Awake()
        {
            _initialSpeed = Speed;
        }

        /// <summary>A pooled object taken out again starts over at its initial speed.</summary>
        protected virtual void OnEnable()
        {
            Speed = _initialSpeed;
        }

        protected virtual void Update()
        {
            Move();
        }

        public virtual void Move()
        {
            Speed += Acceleration * Time.deltaTime;
            _movement = Direction * Speed * Time.deltaTime;
            transform.position += _movement;
        }
    }
}
