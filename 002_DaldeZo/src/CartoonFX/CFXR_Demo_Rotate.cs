/*
 * Each frame, orbits this object around the point center on axis at speed degrees per second.
 */
using UnityEngine;

namespace CartoonFX
{
    public class CFXR_Demo_Rotate : MonoBehaviour
    {
        public Vector3 axis = new Vector3(0, 1, 0);
        public float speed = 1;
        public Vector3 center;

        void Update()
        {
            transform.RotateAround(center, axis, speed * Time.deltaTime);
        }
    }
}
