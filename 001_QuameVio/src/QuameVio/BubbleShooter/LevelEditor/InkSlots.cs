/*
 * Shows the icons of the level editor's two active paints in two image slots. It subscribes to the
 * editor's ActivePaint1Changed and ActivePaint2Changed events in Start and removes those handlers
 * in OnDestroy. Each handler looks up the paint's icon in the editor's icon database by the
 * paint's icon key.
 */
using UI = UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
    [UnityEngine.SelectionBase]
    public class InkSlots : UnityEngine.MonoBehaviour
    {
        public LevelEditor levelEditor = null;

        public UI.Image slot1Image;
        public UI.Image slot2Image;

        void Start()
        {
            // Because the subscription happens in Start, paint changes raised before Start are not
            // shown until the next change.
            levelEditor.ActivePaint1Changed += OnActivePaint1Changed;
            levelEditor.ActivePaint2Changed += OnActivePaint2Changed;
        }

        void OnDestroy()
        {
            if (levelEditor)
            {
                levelEditor.ActivePaint1Changed -= OnActivePaint1Changed;
                levelEditor.ActivePaint2Changed -= OnActivePaint2Changed;
            }
        }

        void OnActivePaint1Changed(IPaintable paintable)
        {
            // A null paint and a paint whose icon lookup returns null both clear the sprite and
            // hide the slot, so a slot is visible only while it holds a sprite.
            if (paintable == null)
            {
                slot1Image.sprite = null;
                slot1Image.gameObject.SetActive(false);
            }
            else
            {
                var sprite = levelEditor.iconDatabase.GetIcon(paintable.iconKey);

                if (sprite != null)
                {
                    slot1Image.sprite = sprite;
                    slot1Image.gameObject.SetActive(true);
                }
                else
                {
                    slot1Image.sprite = null;
                    slot1Image.gameObject.SetActive(false);
                }
            }
        }

        void OnActivePaint2Changed(IPaintable paintable)
        {
            // Follows the same rules as the first slot, applied to slot2Image.
            if (paintable == null)
            {
                slot2Image.sprite = null;
                slot2Image.gameObject.SetActive(false);
            }
            else
            {
                var sprite = levelEditor.iconDatabase.GetIcon(paintable.iconKey);

                if (sprite != null)
                {
                    slot2Image.sprite = sprite;
                    slot2Image.gameObject.SetActive(true);
                }
                else
                {
                    slot2Image.sprite = null;
                    slot2Image.gameObject.SetActive(false);
                }
            }
        }
    }
}
