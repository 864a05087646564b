/*
 * Map event option button. Init stores the option index, the label, and the reward hint text and
 * sprite, and a click forwards the index to CAUiMapEvent.me.OnBtn. The AHintable overrides show a
 * hint without a header when either hint text or a sprite is set, with the sprite drawn 200 units
 * high.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garvador.Map
{
    public class CAUiMapEventButton : AHintable
    {
        public Text text;

        public int iOption;

        string hintText;

        Sprite rewardSprite;

        /// <summary>
        /// Converting a UnityEngine.Object to bool gives false for null or destroyed objects.
        /// </summary>
        public override bool shouldHint { get { return !string.IsNullOrEmpty(hintText) || (bool)rewardSprite; } }
        public override bool isText { get { return !ArrayUtils.IsNullOrEmpty(hintText); } }

        public void Init(int _i, string _text, string _rewardText, Sprite _rewardSprite)
        {
            iOption = _i;
            text.text = _text;
            hintText = _rewardText;
            rewardSprite = _rewardSprite;
        }

        public void OnBtn()
        {
            CAUiMapEvent.me.OnBtn(iOption);
        }

        protected override string GetHintDesc()
        {
            return hintText;
        }
        protected override string GetHintHeader()
        {
            return null;
        }
        protected override SpriteWithSize GetSpriteData()
        {
            // The width keeps the sprite's aspect ratio at a height of 200; for example, bounds of
            // 2 by 1 give a size of 400 by 200.
            return new SpriteWithSize()
            {
                sprite = rewardSprite,
                size = new Vector2(200f * rewardSprite.bounds.size.x / rewardSprite.bounds.size.y, 200),
            };
        }
    }
}
