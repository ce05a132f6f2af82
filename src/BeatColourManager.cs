/*
 * Hands out beat colours by index from a fixed palette, building the BeatColourData list on the
 * first request.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;

// The beats' colour sets, handed out in turn by beat index.
public class BeatColourManager : MonoSingleton<BeatColourManager>
{
    private static readonly Color[] s_bodyColours =
    {
        new Color(1f, 0.32f, 0.45f),
        new Color(0.25f, 0.8f, 1f),
        new Color(1f, 0.85f, 0.2f),
        new Color(0.45f, 1f, 0.45f),
        new Color(0.75f, 0.45f, 1f)
    };

    private List<BeatColourData> m_colours;

    public BeatColourData GetColourData(int index)
    {
        if (m_colours == null)
        {
            m_colours = new List<BeatColourData>();
            foreach (Color body in s_bodyColours)
            {
                m_colours.Add(new BeatColourData { m_bodyColour = body });
            }
        }
        // Abs, then modulo, cycles through the five colours: index 7 gives colour 2 and index -3
        // gives colour 3.
        return m_colours[Mathf.Abs(index) % m_colours.Count];
    }
}
