/*
 * Makes the attached Light flicker. It picks a random target intensity every 0.05 to 0.2 seconds
 * of unscaled time and moves toward it at a speed set to reach it by the next pick.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class FireFlicker : MonoBehaviour
{
    [SerializeField]
    private float _minIntensity = 0.5f;
    [SerializeField]
    private float _maxIntensity = 2f;

    private Light m_Light;

    private float _nextIntensityValue = 1f;
    private float _nextUpdateTime;
    private float _nextChangeDuration;
    private float _speed;

    private void Start()
    {
        m_Light = GetComponent<Light>();
        _nextUpdateTime = Time.unscaledTime;
    }

    private void Update()
    {
        if (Time.unscaledTime > _nextUpdateTime)
        {
            _nextChangeDuration = Random.Range(0.05f, 0.2f);
            // Advancing from the previous deadline rather than from now prevents drift, but after
            // a long pause several frames pick new targets without moving.
            _nextUpdateTime += _nextChangeDuration;
            _nextIntensityValue = Random.Range(_minIntensity, _maxIntensity);
            // For example, going from intensity 1 to a target of 1.6 over 0.1 s gives a speed of 6
            // per second.
            _speed = Mathf.Abs(m_Light.intensity - _nextIntensityValue) / _nextChangeDuration;
        }
        else
        {
            m_Light.intensity = Mathf.MoveTowards(m_Light.intensity, _nextIntensityValue, _speed * Time.deltaTime);
        }
    }
}
