/*
 * Swaps the attached Image between onSprite and offSprite to mirror the music flag (when music is
 * set) or the sound flag, redrawing on every GameOptions.Changed while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(Image))]
    public sealed class MoonToggleVisual : MonoBehaviour
    {
        public bool music;
        public Sprite onSprite;
        public Sprite offSprite;
        Image target;

        void OnEnable()
        {
            target=GetComponent<Image>();
            GameOptions.Changed+=Refresh;
            Refresh();
        }
        void OnDisable(){GameOptions.Changed-=Refresh;}
        void Refresh()
        {
            if(target) target.sprite=(music?GameOptions.Music:GameOptions.Sound)?onSprite:offSprite;
        }
    }
}
