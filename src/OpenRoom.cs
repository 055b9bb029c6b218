/*
 * Plays the build sound and shakes the scroll view, or destroys its object.
 */
using UnityEngine;

public class OpenRoom : MonoBehaviour {
    private void Shake() {
        Sound.instance.Play("Build");
        SkillBuilder.instance.ScrollViewShake();
    }

    private void DestroySelf() {
        Destroy(gameObject);
    }
}
