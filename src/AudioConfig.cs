/// <summary>
/// Groups three private float volume levels: music, effects and interface sounds.
/// </summary>
public class AudioConfig
{
    float music_dB;
    float effects_dB;
    float ui_dB;
}
