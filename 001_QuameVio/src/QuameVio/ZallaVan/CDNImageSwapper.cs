/*
 * Replaces this object's graphic with a downloaded texture looked up by filename, when one exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan {
public class CDNImageSwapper : MonoBehaviour {
    public string filename;

    // Use this for initialization
    void Awake () {
        Texture2D t = ContentDownloadManagerOld.GetTexture(filename);
        if (!t)
            return;

        RawImage img = GetComponent<RawImage>();
        SpriteRenderer s = GetComponent<SpriteRenderer>();
        Image i = GetComponent<Image>();

        // Only the first component found is used, in the order RawImage, SpriteRenderer, Image,
        // and sprites are built from the whole texture with a centred pivot.
        if (img)
            img.texture = t;
        else if (s) {
            s.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
        }
        else if (i) {
            i.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
        }
	}
}
}
