// Stand-in of UnityEngine.SceneManagement: the app runs in one scene, so SceneManager reports that scene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static int sceneCount => 1;

        public static Scene GetActiveScene() => default;
    }
}
