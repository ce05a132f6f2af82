/*
 * An empty MonoBehaviour base with a Start that subclasses can override.
 */
using UnityEngine;

public class BaseBehaviour : MonoBehaviour
{
    protected virtual void Start()
    {
    }
}
