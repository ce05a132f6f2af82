using UnityEngine;

// A level's music: layers played together, and for each beat count the layers heard ("0,2").
public class SoundLayers : ScriptableObject
{
    public AudioClip[] soundLayers;
    public string[] soundLayerProgression;
}
