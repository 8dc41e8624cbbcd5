/*
 * Shows the selected character on the shop button: UpdatePicture takes the normal sprite from
 * regSprites and the pressed sprite from tapSprites by the persister's CurrentCharIndex.
 */
using UnityEngine;
using UnityEngine.UI;

    public class ShopButtonController: MonoBehaviour
    {
        public Sprite[] regSprites;
        public Sprite[] tapSprites;
        
        private Image _untapImage;
        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _untapImage = GetComponent<Image>();
        }

        public void UpdatePicture()
        {
            _untapImage.sprite = regSprites[Singleton<Toolbox>.Instance.statePersister.CurrentCharIndex];
            // SpriteState is a struct, so the edited copy must be assigned back.
            var ss = _button.spriteState;
            ss.pressedSprite = tapSprites[Singleton<Toolbox>.Instance.statePersister.CurrentCharIndex];
            _button.spriteState = ss;
        }
    }
