/*
 * Stores In and Out points and a setup flag; Start and Update are empty hooks that subclasses can
 * override.
 */
using UnityEngine;

public class LinkedSpawnedObject : MonoBehaviour
{
    public bool InOutSetup { get; set; }

    public Vector3 In, Out;

    protected virtual void Start()
    {

    }

    protected virtual void Update()
    {

    }
}
