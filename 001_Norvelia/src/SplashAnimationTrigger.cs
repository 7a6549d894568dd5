/*
 * Starts Splash.Explode as a coroutine run by the Splash component itself.
 */
using UnityEngine;

public class SplashAnimationTrigger : MonoBehaviour
{
    public Splash s;

    public void Explode()
    {
        s.StartCoroutine(s.Explode());
    }
}
