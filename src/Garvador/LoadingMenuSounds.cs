/*
 * Builds the loading menu's sound set, which pushes itself onto the shared stack so that it
 * becomes the current giver.
 */
namespace Garvador
{
    public class LoadingMenuSounds : ISoundGiver
    {
        public LoadingMenuSounds()
        {
        }

        protected override void Init()
        {
            _me.Push(this);

            AddEntry("ui_button_click_generic", 0, Sound.MixerGroup.UISounds);
            AddEntry("ui_popup_close", 0, Sound.MixerGroup.UISounds);
            AddEntry("ui_game_start", 0, Sound.MixerGroup.UISounds);
        }
    }
}
