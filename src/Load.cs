using System;
using Core.Utils;
using UnityEngine;

// Loads an asset of a bundle (Resources path bundle/asset) and hands it on.
public class Load : MonoSingleton<Load>
{
    public void LoadAssets(string bundle, string asset, Action<UnityEngine.Object> onLoaded)
    {
        UnityEngine.Object loaded = Resources.Load(bundle + "/" + asset);
        if (loaded != null && onLoaded != null)
        {
            onLoaded(loaded);
        }
    }
}
