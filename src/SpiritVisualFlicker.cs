/*
 * Makes an object look like a flickering, hovering spirit. Each frame a Perlin noise sample sets
 * the alpha of the tint, which is pushed through one shared MaterialPropertyBlock to every cached
 * renderer, and the transform bobs on a sine wave around its enable-time position. A random phase
 * per enable keeps copies out of step.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class SpiritVisualFlicker : MonoBehaviour
{
    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

    [Header("Flicker")]
    public Color tint = new Color(0.55f, 0.85f, 1f, 0.55f);
    [Range(0f, 1f)]
    public float minAlpha = 0.22f;
    [Range(0f, 1f)]
    public float maxAlpha = 0.72f;
    [Min(0f)]
    public float flickerSpeed = 7f;

    [Header("Motion")]
    [Min(0f)]
    public float bobHeight = 0.12f;
    [Min(0f)]
    public float bobSpeed = 1.35f;

    private Renderer[] renderers;
    private MaterialPropertyBlock propertyBlock;
    private Vector3 startLocalPosition;
    private float phase;

    private void Awake()
    {
        // Passing true includes inactive children, so renderers switched on later still get the
        // colour.
        renderers = GetComponentsInChildren<Renderer>(true);
        propertyBlock = new MaterialPropertyBlock();
        startLocalPosition = transform.localPosition;
        phase = Random.value * 100f;
    }

    private void OnEnable()
    {
        // Re-captured on every enable, so the bob centres on wherever the object sits when it
        // reappears.
        startLocalPosition = transform.localPosition;
        phase = Random.value * 100f;
    }

    private void Update()
    {
        float noise = Mathf.PerlinNoise(phase, Time.time * flickerSpeed);
        // Perlin noise returns roughly 0 to 1, so with the defaults a sample of 0.5 gives 0.22 +
        // 0.5 × 0.5 = 0.47.
        float alpha = Mathf.Lerp(minAlpha, maxAlpha, noise);
        Color currentTint = tint;
        currentTint.a = alpha;
        ApplyColor(currentTint);

        if (bobHeight > 0f)
        {
            float offset = Mathf.Sin((Time.time + phase) * bobSpeed) * bobHeight;
            transform.localPosition = startLocalPosition + Vector3.up * offset;
        }
    }

    private void ApplyColor(Color color)
    {
        if (renderers == null)
        {
            return;
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            if (renderer == null)
            {
                continue;
            }

            // Reading the block first keeps other properties already set on this renderer.
            renderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetColor(BaseColorId, color);
            propertyBlock.SetColor(ColorId, color);
            // The multiply scales all four channels, so an alpha of 0.47 becomes 0.752 here.
            propertyBlock.SetColor(EmissionColorId, color * 1.6f);
            renderer.SetPropertyBlock(propertyBlock);
        }
    }
}
