/*
 * Gives a UI image a hover glow through its own copy of the material: Start clones the material,
 * clears the glow and scales the halftone texture to the rect, and the mouse callbacks set
 * _GlowScale to 1 or 0. ToggleEffectEnabled only gates turning the glow on, so leaving still
 * clears it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HoverEffect : MonoBehaviour
{
    private Image _image;
    private Material _material;

    private bool _listenerActive = true;

    [SerializeField] [Range(0, 1)] private float alphaMinimumForHover = 1;

    private void Start()
    {
        _image = GetComponent<Image>();
        _material = new Material(_image.material);
        _material.SetFloat("_GlowScale", 0);
        // Tiling is 0.0175 per pixel, so a 200 by 100 rect gets 3.5 by 1.75.
        _material.SetTextureScale("_HalftonePattern", new Vector2(0.0175f *_image.rectTransform.rect.width, 0.0175f *_image.rectTransform.rect.height));
        _image.material = _material;
        // Hits only count where sprite alpha reaches this threshold; the default 1 limits them to
        // fully opaque pixels.
        _image.alphaHitTestMinimumThreshold = alphaMinimumForHover;
    }

    public void OnMouseEnter()
    {
        if (_material != null && _listenerActive)
        {
            _material.SetFloat("_GlowScale", 1);
        }
    }

    public void OnMouseExit()
    {
        if (_material != null)
        {
            _material.SetFloat("_GlowScale", 0);
        }
    }

    private void OnDestroy()
    {
        // The copy made in Start belongs to this image alone, so it goes with it.
        if (_material != null)
        {
            Destroy(_material);
        }
    }

    public void ToggleEffectEnabled(bool flag)
    {
        _listenerActive = flag;
    }
}
