/*
 * Provides brief visual feedback for game events: a random camera jitter, a tinted flash on a
 * background image, a confetti burst and a quick scale pop on any transform. Other scripts reach
 * it through the static Instance set in Awake. Each effect runs as its own coroutine, so several
 * can overlap. Shake and flash return to the camera position and panel color cached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class JuiceEffects : MonoBehaviour
{
    public static JuiceEffects Instance;

    [Header("Elements")]
    public Camera mainCamera;
    public Image backgroundPanel;
    public ParticleSystem confettiParticles;
    
    [Header("Settings")]
    public float shakeDuration = 0.2f;
    public float shakeMagnitude = 0.3f;
    
    private Color originalBgColor;
    private Vector3 originalCamPos;

    void Awake() { Instance = this; }

    void Start()
    {
        // Shakes offset from this cached position, so a camera moved after Start snaps back to it
        // when a shake ends.
        originalCamPos = mainCamera.transform.position;
        if (backgroundPanel) originalBgColor = backgroundPanel.color;
    }

    public void ShakeCamera()
    {
        StartCoroutine(ShakeCoroutine());
    }

    IEnumerator ShakeCoroutine()
    {
        float elapsed = 0f;
        while (elapsed < shakeDuration)
        {
            float x = Random.Range(-1f, 1f) * shakeMagnitude;
            float y = Random.Range(-1f, 1f) * shakeMagnitude;
            // Z stays fixed, while x and y each get an offset between -shakeMagnitude and
            // +shakeMagnitude, up to 0.3 units with the defaults.
            mainCamera.transform.position = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);
            elapsed += Time.deltaTime;
            yield return null;
        }
        mainCamera.transform.position = originalCamPos;
    }

    public void FlashScreen(bool positive)
    {
        StartCoroutine(FlashCoroutine(positive ? Color.green : Color.red));
    }

    IEnumerator FlashCoroutine(Color targetColor)
    {
        // Without a panel the flash does nothing, which matches Start skipping the color cache in
        // that case.
        if (!backgroundPanel) yield break;
        
        // Flash to color instantly
        targetColor.a = 0.3f; // Semi-transparent
        backgroundPanel.color = targetColor;
        
        yield return new WaitForSeconds(0.1f);
        
        backgroundPanel.color = originalBgColor; // Restore base color
    }

    public void PlayParticles()
    {
        if (confettiParticles) confettiParticles.Play();
    }
    
    public void PopObject(Transform obj)
    {
        StartCoroutine(PopCoroutine(obj));
    }
    
    IEnumerator PopCoroutine(Transform obj)
    {
        Vector3 originalScale = Vector3.one; // Assuming target is always 1,1,1 after pop
        Vector3 bigScale = Vector3.one * 1.2f;
        
        // Scale UP fast
        float timer = 0;
        while (timer < 0.1f)
        {
            obj.localScale = Vector3.Lerp(originalScale, bigScale, timer/0.1f);
            timer += Time.deltaTime;
            yield return null;
        }
        // Grows from 1 to 1.2 over 0.1 seconds, then jumps straight back to unit scale with no
        // shrinking phase.
        obj.localScale = originalScale;
    }
}
