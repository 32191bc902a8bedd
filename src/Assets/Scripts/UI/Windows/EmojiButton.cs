/*
 * Forwards a click to the exhibition, which expresses the emoji with the serialized sprite ID.
 */
using UnityEngine;

public class EmojiButton : MonoBehaviour
{
    [SerializeField] private int _emojiSpriteID;

    public void OnClick()
    {
        Singleton<ExhibitionBehaviour>.Instance.ExpressEmoji(this._emojiSpriteID);
    }
}
