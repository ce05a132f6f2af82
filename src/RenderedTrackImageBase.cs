/*
 * Shows one track's sprite and fades it, to full alpha when highlighted and 0.35 otherwise,
 * keeping the renderer's RGB.
 */
using UnityEngine;

// The rendered picture of one track; dimmed unless its track is the one to spawn on.
public class RenderedTrackImageBase : MonoBehaviour
{
    private const float DIMMED_ALPHA = 0.35f;

    private SpriteRenderer m_spriteRenderer;

    private SpriteRenderer Renderer
    {
        get
        {
            // Fetched once and cached; if the object has no SpriteRenderer, one is added.
            if (m_spriteRenderer == null)
            {
                m_spriteRenderer = GetComponent<SpriteRenderer>();
                if (m_spriteRenderer == null)
                {
                    m_spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
                }
            }
            return m_spriteRenderer;
        }
    }

    public void SetSprite(Sprite sprite)
    {
        Renderer.sprite = sprite;
    }

    public void ShowAsHighlighted(bool highlighted)
    {
        Color colour = Renderer.color;
        colour.a = highlighted ? 1f : DIMMED_ALPHA;
        Renderer.color = colour;
    }

    public float GetSpriteBoundsX()
    {
        // Width in the sprite's own units, before any transform scale; a sprite must be set first.
        return Renderer.sprite.bounds.size.x;
    }
}
