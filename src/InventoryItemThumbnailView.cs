/*
 * One inventory slot: Init with an item shows its thumbnail, brightens the border and hooks up the
 * click, while Init with null hides the thumbnail, disables the button and dims the border.
 * SetSelected drives the animator's Selected flag.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Button))]
public class InventoryItemThumbnailView : MonoBehaviour
{
    public InventoryItem ItemData { get; private set; }
    public string ItemKey { get; private set; }

    [SerializeField] private Image _thumbnailImage;
    [SerializeField] private Image _thumbnailBorder;
    [SerializeField] private Animator _animator;
    [SerializeField] private Button _button;
    
    public void Init(InventoryItem itemData, string itemKey, UnityEngine.Events.UnityAction onClick)
    {
        _thumbnailImage.gameObject.SetActive(itemData != null);
        _button.enabled = itemData != null;
        if (itemData != null)
        {
            // With null these properties keep whatever an earlier Init set.
            ItemData = itemData;
            ItemKey = itemKey;
            _thumbnailImage.sprite = itemData.ThumbnailCloseup;
            _thumbnailBorder.color = new Color(1f, 1f, 1f, 0.75f);
            // AddListener appends, so a repeated Init adds this handler alongside earlier ones.
            _button.onClick.AddListener(onClick);
        }
        else
        {
            _thumbnailBorder.color = new Color(1f, 1f, 1f, 0.2f);
        }
    }

    public void SetSelected(bool flag)
    {
        _animator.SetBool("Selected",flag);
    }

}
