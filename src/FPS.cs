/*
 * Shows frames per second averaged over the last 30 frames in a sibling Text, using a ring buffer
 * with a running sum.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class FPS : MonoBehaviour {
    private float[] times = new float[30];

    private Text text;
    private int index;
    private float factor;
    private float sum;

    void Start() {
        text = GetComponent<Text>();
        text.text = String.Empty;

        factor = 1f / times.Length;
    }

    void Update() {
        if (++index >= times.Length) {
            index = 0;
        }

        sum -= times[index];
        times[index] = Time.deltaTime;
        sum += times[index];

        // Thirty frames of 0.02 s give sum 0.6, average 0.02 and "50.0"; until the buffer fills,
        // empty slots count as zero and the reading runs high.
        text.text = (1f / (sum * factor)).ToString("f1");
    }
}
