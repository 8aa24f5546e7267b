/*
 * Drives a particle system's emission from device shaking. Each physics step measures the largest
 * per-axis change in acceleration per second, raises the emission rate while that value is at or
 * above minShakeDiff, and lowers it otherwise. A start-up burst runs alongside, and the larger of
 * the two rates is applied. Emission is switched off whenever the rate is not positive, and
 * holding Space sets the shake to maxShakeDiff.
 */
using UnityEngine;

public class Snowglobe : MonoBehaviour
{
    private ParticleSystem pSystem;
    private Vector3 accOld;
    private Vector3 acc;
    private float shakeDiff;
    private float emissionRate;
    public float minEmissionRate = 0.0f;
    public float maxEmissionRate;
    public float minShakeDiff = 0.6f;
    public float maxShakeDiff = 0.6f;
    public float minShakeTime = 0.5f;
    private float startEmissionCounter;
    private float startEmissionRate;
    public float startEmissionRateStart = 20.0f;
    public float startEmissionDuration = 5.0f;
    public float startEmissionFade = 10.0f;

    void Awake()
    {
        pSystem = gameObject.GetComponent<ParticleSystem>();
        var em = pSystem.emission;
        em.enabled = false;
         
        // Seeding the previous reading keeps the first step from measuring against zero.
        accOld = Input.acceleration;
        emissionRate = 0.0f;
        startEmissionCounter = startEmissionDuration + startEmissionFade;
    }

    void FixedUpdate()
    {
        if (Input.GetKey(KeyCode.Space)) {
            shakeDiff = maxShakeDiff;
        }
        else {
            acc = Input.acceleration;
            float diffX = Mathf.Abs(acc.x - accOld.x);
            float diffY = Mathf.Abs(acc.y - accOld.y);
            float diffZ = Mathf.Abs(acc.z - accOld.z);
            float diffMax = Mathf.Max(Mathf.Max(diffX, diffY), diffZ);
            // An axis change of 0.012 over a 0.02 s step gives 0.6, which reaches the default
            // threshold.
            shakeDiff = diffMax / Time.fixedDeltaTime;
            accOld = acc;
        }
 
        //startEmission
        if (startEmissionCounter > 0.0f) {
            startEmissionCounter -= Time.fixedDeltaTime;
            // With the defaults the counter starts at 15. The rate is 20 while the counter is
            // above 10, then falls linearly, so 5 remaining gives 10.
            if (startEmissionCounter > startEmissionFade) {
                startEmissionRate = startEmissionRateStart;
            } else {
                startEmissionRate = startEmissionCounter / startEmissionFade * startEmissionRateStart;
            }
        } else {
            startEmissionRate = 0.0f;
        }
 
        // Set emission rate based on shake diff level
        var em = pSystem.emission;
        if (shakeDiff >= minShakeDiff) {
            // Increment emission rate
            emissionRate = Mathf.Clamp(emissionRate + ((maxEmissionRate - minEmissionRate) * (maxShakeDiff > minShakeDiff ? (shakeDiff - minShakeDiff) / (maxShakeDiff - minShakeDiff) : 1) * Time.fixedDeltaTime), minEmissionRate, maxEmissionRate);
            em.rateOverTime = emissionRate;
        } else {
            // Reset emission rate linear to zero, used if single high peak in acceleration
            emissionRate -= 0.33f * maxEmissionRate * Time.fixedDeltaTime;
        }
         
        // Need to enforce startemission rate, since update max value
        emissionRate = Mathf.Max(startEmissionRate, emissionRate);
         
        if (emissionRate > 0) {
            em.rateOverTime = emissionRate;
        }
        em.enabled = (emissionRate > 0);
    }
}
