using System;
using UnityEngine;
using Xunit;

// One class, so no two tests share the engine's static state at once.
public class GDPRManagerTests : IDisposable
{
    GameObject manager;

    public void Dispose() => UnityEngine.Object.Destroy(manager);

    [Fact]
    public void TheFirstManagerIsTheInstanceAndASecondDestroysItsOwnObject()
    {
        var hidden = GDPRManager.Instance;
        Assert.Equal(HideFlags.HideAndDontSave, hidden.gameObject.hideFlags);
        UnityEngine.Object.Destroy(hidden.gameObject);

        manager = new GameObject();
        var first = manager.AddComponent(typeof(GDPRManager));
        var second = new GameObject();
        second.AddComponent(typeof(GDPRManager));

        Assert.True(second == null);
        Assert.Same(first, GDPRManager.Instance);
    }
}
