/*
 * Component whose Start and Update are empty, so it does nothing.
 */
using UnityEngine;

public class ThemeChange : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
