/*
 * Shows the "CanvasINS" asset with a ButtonFunc attached when the "haveRead" preference is missing
 * or zero, sets 60 fps on iPhone, and starts Facebook SDK initialisation.
 */
using System;
using Facebook.Unity;
using UnityEngine;

public class Analytics : MonoBehaviour
{
	private void Awake()
	{
		if (PlayerPrefs.HasKey("haveRead"))
		{
			if (PlayerPrefs.GetInt("haveRead") == 0)
			{
				Core.Utils.MonoSingleton<Load>.Instance.LoadAssets("ins", "CanvasINS", delegate(UnityEngine.Object obj)
				{
					(UnityEngine.Object.Instantiate(obj) as GameObject).AddComponent<ButtonFunc>();
				});
			}
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				Application.targetFrameRate = 60;
			}
			FB.Init(FBInitCallback, null, null);
		}
		else
		{
			// Storing 0 on first launch means later launches take the upper branch and keep
			// showing the canvas while the value stays 0.
			PlayerPrefs.SetInt("haveRead", 0);
			Core.Utils.MonoSingleton<Load>.Instance.LoadAssets("ins", "CanvasINS", delegate(UnityEngine.Object obj)
			{
				(UnityEngine.Object.Instantiate(obj) as GameObject).AddComponent<ButtonFunc>();
			});
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				Application.targetFrameRate = 60;
			}
			FB.Init(FBInitCallback, null, null);
		}
	}

	/// <summary>
	/// Runs once FB.Init finishes; it is empty, so nothing happens after initialisation.
	/// </summary>
	private void FBInitCallback()
	{
	}

	public void OnApplicationPause(bool paused)
	{
	}
}
