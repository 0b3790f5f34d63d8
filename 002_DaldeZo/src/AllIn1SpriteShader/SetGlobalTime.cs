using UnityEngine;

namespace AllIn1SpriteShader{
    [ExecuteInEditMode] //so it works in the editor without entering playmode
    public class SetGlobalTime : MonoBehaviour {

        int globalTime;

        void Start() {
            globalTime = Shader.PropertyToID("globalUnscaledTime"); //for performance: grabs the ID just once
        }

        /// <summary>
        /// A Time.time of 20 s sets globalUnscaledTime to 1.0 for every shader reading it.
        /// </summary>
        void Update() {
            Shader.SetGlobalFloat(globalTime, Time.time / 20); //Divides by 20 to slow down time
        }
    }
}
