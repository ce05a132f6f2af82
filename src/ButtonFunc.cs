using UnityEngine;

// The info screen's button: remembers the screen was read and removes it.
public class ButtonFunc : MonoBehaviour
{
    public void OnClick()
    {
        PlayerPrefs.SetInt("haveRead", 1);
        PlayerPrefs.Save();
        Destroy(gameObject);
    }
}
