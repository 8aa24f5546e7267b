/*
 * Shows a count badge, hiding it for zero or negatives unless hideIfNotPositiv is off, and plays
 * its Animation only when the value changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notifier : MonoBehaviour {
    public Text text;
    public bool hideIfNotPositiv = true;

    private int current = -1;

    public void SetValue(int _count) {
        if (_count > 0 || !hideIfNotPositiv) {
            text.text = _count.ToString();
            gameObject.SetActive(true);

            if (current != _count) {
                current = _count;

                Animation anim = GetComponent<Animation>();
                if (anim != null) {
                    anim.Play();
                }
            }
        } else {
            // Resetting to -1 makes the animation replay when the same count is shown again after
            // hiding.
            current = -1;
            gameObject.SetActive(false);
        }
    }
}
