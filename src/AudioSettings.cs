/*
 * Keeps the audio options panel and the live audio state in step with the stored settings. Awake
 * wires each checkbox and the volume slider to a handler. SetValues reads the stored values into
 * the controls and the mixers, both in Awake and each time the options menu opens. Each handler
 * writes its value to GlobalVariableManager.settings and also applies it to ExtendedAudioSource,
 * so the stored value and the live state change together.
 */
using Echoes;
using Echoes.GameManagement;
using Echoes.AudioTools;
using UnityEngine;

public class AudioSettings : MonoBehaviour
{
    private const string _Mute = "Mute";
    private const string _Music = "Music";
    private const string _SFX = "SFX";
    private const string _UIAudio = "UIAudio";
    private const string _Volume = "Volume";

    [SerializeField]
    private CheckBox m_Mute;

    [SerializeField]
    private CheckBox m_Music;

    [SerializeField]
    private CheckBox m_SFX;

    [SerializeField] 
    private CheckBox m_UIAudio;

    [SerializeField]
    private ScreenSpaceSlider m_VolumeSlider;

    private void Awake()
    {
        m_Mute.OnToggle += ToggleMute;
        m_Music.OnToggle += ToggleMusic;
        m_SFX.OnToggle += ToggleSFX;
        m_UIAudio.OnToggle += ToggleUIAudio;
        m_VolumeSlider.OnSlide += SetMasterVolume;

        // Subscribing to the static menu event refreshes the panel from the stored settings on
        // every opening, not just once; OnDestroy removes the subscription so a destroyed panel is
        // not called.
        OptionsMenu.OnOpenMenu += SetValues;

        SetValues();
    }

    private void OnDestroy()
    {
        OptionsMenu.OnOpenMenu -= SetValues;
    }

    private void SetValues()
    {
        // Missing keys fall back to defaults: mute off, every sound group on and volume at 1.
        bool mute = GlobalVariableManager.settings.GetBoolean(_Mute, false);
        m_Mute.SetValue(mute);
        ExtendedAudioSource.mute = mute;

        // One SFX flag governs four mixers: combat effects, combat vocals, story effects and
        // soundscape.
        bool sfx = GlobalVariableManager.settings.GetBoolean(_SFX, true);
        m_SFX.SetValue(sfx);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.CombatSFX, sfx);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.CombatVocals, sfx);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.StorySFX, sfx);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.Soundscape, sfx);

        bool uiAudio = GlobalVariableManager.settings.GetBoolean(_UIAudio, true);
        m_UIAudio.SetValue(uiAudio);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.UISFX, uiAudio);

        bool music = GlobalVariableManager.settings.GetBoolean(_Music, true);
        m_Music.SetValue(music);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.Music, music);

        float volume = GlobalVariableManager.settings.GetFloat(_Volume, 1f);
        m_VolumeSlider.SetValue(volume);
    }

    private void ToggleMute(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_Mute, value);
        // mute is a global switch on ExtendedAudioSource, separate from the per-mixer audible
        // flags that the other toggles set.
        ExtendedAudioSource.mute = value;
    }

    private void ToggleMusic(bool value)
    {
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.Music, value);
        GlobalVariableManager.settings.SetBoolean(_Music, value);
    }

    private void ToggleSFX(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_SFX, value);

        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.CombatSFX, value);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.CombatVocals, value);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.StorySFX, value);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.Soundscape, value);
    }

    private void ToggleUIAudio(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_UIAudio, value);
        ExtendedAudioSource.SetMixerAudible(ExtendedAudioSource.MixerType.UISFX, value);
    }

    private void SetMasterVolume(float value)
    {
        GlobalVariableManager.settings.SetFloat(_Volume, value);
        ExtendedAudioSource.masterVolume = value;
    }
}
