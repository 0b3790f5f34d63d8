// Stand-in of AsyncAwaitUtil: Awaiters' yield instructions, usable in coroutines and awaitable; an awaited
// instruction runs as a coroutine on a hidden runner, so the await resumes in the player loop.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Builds yield instructions and makes them, or an IEnumerator, awaitable: each awaited one is
/// started via PlayerLoop.Post as a coroutine on one shared hidden runner, and its task completes
/// when that coroutine ends.
/// </summary>
public static class Awaiters
{
    public static WaitForUpdate NextFrame => new WaitForUpdate();
    public static WaitForEndOfFrame EndOfFrame => new WaitForEndOfFrame();
    public static WaitForFixedUpdate FixedUpdate => new WaitForFixedUpdate();
    public static WaitForSeconds Seconds(float seconds) => new WaitForSeconds(seconds);
    public static WaitForSecondsRealtime SecondsRealtime(float seconds) => new WaitForSecondsRealtime(seconds);
    public static WaitUntil Until(Func<bool> predicate) => new WaitUntil(predicate);
    public static WaitWhile While(Func<bool> predicate) => new WaitWhile(predicate);
}

public class WaitForUpdate : CustomYieldInstruction
{
    readonly int frame = Time.frameCount;
    public override bool keepWaiting => Time.frameCount <= frame;
}

public static class IEnumeratorAwaitExtensions
{
    sealed class AsyncCoroutineRunner : MonoBehaviour
    {
        static AsyncCoroutineRunner instance;
        public static AsyncCoroutineRunner Instance => instance != null ? instance : instance = new GameObject("AsyncCoroutineRunner").AddComponent<AsyncCoroutineRunner>();
    }

    static TaskAwaiter Run(object instruction)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        IEnumerator Wait()
        {
            yield return instruction;
            tcs.TrySetResult(true);
        }
        PlayerLoop.Post(() => AsyncCoroutineRunner.Instance.StartCoroutine(Wait()));
        return ((Task)tcs.Task).GetAwaiter();
    }

    public static TaskAwaiter GetAwaiter(this YieldInstruction instruction) => Run(instruction);
    public static TaskAwaiter GetAwaiter(this CustomYieldInstruction instruction) => Run(instruction);
    public static TaskAwaiter GetAwaiter(this IEnumerator coroutine) => Run(coroutine);
}
