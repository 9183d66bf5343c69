using UnityEngine;
using Xunit;

// The engine stand-in keeps one world, as the engine does, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world, as a freshly loaded scene, and drives frames of game time
/// the way the host does.
/// </summary>
public abstract class EngineTest
{
    protected EngineTest()
    {
        EngineHost.Reset();
    }

    /// <summary>Runs frames of 1/60 s covering the given game time.</summary>
    protected static void Run(float seconds)
    {
        for (int i = 0; i < System.Math.Round(seconds / Host.FrameTime); i++)
        {
            EngineHost.RunFrame(Host.FrameTime);
        }
    }

    /// <summary>One frame with the left button pressed, as a click.</summary>
    protected static void Click() => EngineHost.RunFrame(Host.FrameTime, Vector2.zero, true);

    /// <summary>
    /// A component on an object that wakes only after <paramref name="configure"/> has set its
    /// fields, as a scene object does after loading.
    /// </summary>
    protected static T Create<T>(string name, System.Action<T> configure = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        configure?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>A camera tagged as the main one, looking at <paramref name="target"/>.</summary>
    protected static Camera MainCamera(Vector3 position, Vector3 target)
    {
        var go = new GameObject("Camera") { tag = "MainCamera" };
        go.transform.position = position;
        go.transform.LookAt(target);
        return go.AddComponent<Camera>();
    }
}
