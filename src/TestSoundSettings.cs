/*
 * Debug panel for live-tuning audio mixer parameters, active only while CACheatCode.cheatActived
 * is set. A fixed table lists each exposed parameter with its mixer, unit, slider range and group.
 * InstantiateGroup builds one prefab row per parameter in a group, reading the current value from
 * the mixer, and ChangeGroup swaps the rows. Each row keeps its slider and input field in step and
 * writes changes to the mixer and to a ParamData record. On disable all records are written as
 * JSON to SoundParams.json, a path relative to the process's working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvador;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class TestSoundSettings: MonoBehaviour{


    /// <summary>
    /// sid is the exposed mixer parameter name, mixer the AudioMixer asset name, id the unit label
    /// and group the set the row is shown with.
    /// </summary>
    private class EffectParam
    {
        public string sid;
        public string mixer;
        public string id;
        public string group;
        public float minValue;
        public float maxValue;
    }

    [System.Serializable]
    private class ParamData 
    {
        public string sid;
        public float value;
    }

    [System.Serializable]
    private class SoundsData 
    {
        public List<ParamData> data = new List<ParamData>();
    }

    public AudioMixer[] mixers;
    Dictionary<string, AudioMixer> _mixers;

    public GameObject prefab;

    /// <summary>
    /// Rows whose id is "%" are edited on the slider in their raw range and shown times 100 in the
    /// input field.
    /// </summary>
    EffectParam[] volumeEffectParams = new EffectParam[]
    {
        new EffectParam(){sid = "Master",       mixer = "MainMixer",    maxValue = 20f,     minValue = -80f,    id = "dB",group ="mixer"},
        new EffectParam(){sid = "SFX",          mixer = "MainMixer",    maxValue = 20f,     minValue = -80f,    id = "dB",group ="mixer"},
        new EffectParam(){sid = "BGMusic",      mixer = "MainMixer",    maxValue = 20f,     minValue = -80f,    id = "dB",group ="mixer"},
        new EffectParam(){sid = "musicVolume",  mixer = "MusicMixer",   maxValue = 20f,     minValue = -80f,    id = "dB",group ="mixer"},
        new EffectParam(){sid = "battleSounds", mixer = "EffectsMixer", maxValue = 20f,     minValue = -80f,    id = "dB",group ="mixer"},
        new EffectParam(){sid = "uiVolume",     mixer = "EffectsMixer", maxValue = 20f,     minValue = -80f,    id = "dB",group ="mixer"},
        new EffectParam(){sid = "voiceVolume",  mixer = "MainMixer",    maxValue = 20f,     minValue = -80f,    id = "dB",group ="mixer"},
        new EffectParam(){sid = "getDamageVolume", mixer = "EffectsMixer", maxValue = 20f,  minValue = -80f,    id = "dB",group ="mixer"},
        //DuckMusic
        new EffectParam(){sid = "ThresholdMusic",  mixer = "MainMixer", maxValue = 0f,      minValue = -80f,    id = "dB",group="DuckMusic"},
        new EffectParam(){sid = "RatioMusic",      mixer = "MainMixer", maxValue = 10f,     minValue = 0f,      id = "%",group="DuckMusic"},
        new EffectParam(){sid = "AttackMusic",     mixer = "MainMixer", maxValue = 10000f,  minValue = 0f,      id = "ms",group="DuckMusic"},
        new EffectParam(){sid = "ReleaseMusic",    mixer = "MainMixer", maxValue = 10000f,  minValue = 0f,      id = "ms",group="DuckMusic"},
        new EffectParam(){sid = "MakeupMusic",     mixer = "MainMixer", maxValue = 40f,     minValue = -80f,    id = "dB",group="DuckMusic"},
        new EffectParam(){sid = "KneeMusic",       mixer = "MainMixer", maxValue = 50f,     minValue = 0f,      id = "dB",group="DuckMusic"},
        new EffectParam(){sid = "SidechainMusic",  mixer = "MainMixer", maxValue = 1f,      minValue = 0f,      id = "%",group="DuckMusic"},
        //DuckEffects
        new EffectParam(){sid = "ThresholdEffects",  mixer = "MainMixer", maxValue = 0f,      minValue = -80f,    id = "dB",group="DuckEffects"},
        new EffectParam(){sid = "RatioEffects",      mixer = "MainMixer", maxValue = 10f,     minValue = 0f,      id = "%",group="DuckEffects"},
        new EffectParam(){sid = "AttackEffects",     mixer = "MainMixer", maxValue = 10000f,  minValue = 0f,      id = "ms",group="DuckEffects"},
        new EffectParam(){sid = "ReleaseEffects",    mixer = "MainMixer", maxValue = 10000f,  minValue = 0f,      id = "ms",group="DuckEffects"},
        new EffectParam(){sid = "MakeupEffects",     mixer = "MainMixer", maxValue = 40f,     minValue = -80f,    id = "dB",group="DuckEffects"},
        new EffectParam(){sid = "KneeEffects",       mixer = "MainMixer", maxValue = 50f,     minValue = 0f,      id = "dB",group="DuckEffects"},
        new EffectParam(){sid = "SidechainEffects",  mixer = "MainMixer", maxValue = 1f,      minValue = 0f,      id = "%",group="DuckEffects"},
        
       

    };
    /// <summary>
    /// Records every row built while the panel is enabled; Release does not remove entries, so each
    /// group switch adds new ones.
    /// </summary>
    SoundsData data = new SoundsData();
    private void OnEnable()
    {
        if(CACheatCode.cheatActived)
        {
            CAMusicPlayer.DisableSwapSnap();
            SoundManager.DisableSwapSnap();
            // Mixers keyed by asset name; each table row's mixer must match one, or the lookup in
            // InstantiateSlider throws.
            _mixers = mixers.ToDictionary(m => m.name);
            InstantiateGroup("mixer");
        }
       
    }
    private void OnDisable()
    {
        if(CACheatCode.cheatActived)
        {
            File.WriteAllText("SoundParams.json", JsonUtility.ToJson(data));
        }
        
    }
    public void ChangeGroup(string group)
    {
        Release();
        InstantiateGroup(group);
    }
    void InstantiateGroup(string group)
    {
        foreach(var param in volumeEffectParams)
        {
            if(param.group == group)InstantiateSlider(param);
        }
    }
    
    void Release()
    {
        // Destroy is deferred to the end of the frame, so iterating the transform while destroying
        // still visits every child, and the old rows remain alongside the new group's rows until
        // then.
        foreach(Transform sl in transform)
        {
            Destroy(sl.gameObject);
        }
    }

    void InstantiateSlider(EffectParam _param)
    {
        var p = new ParamData(){sid = _param.sid};


        var mixer = _mixers[_param.mixer];
        var go =  Instantiate(prefab, transform);
        var _slider = go.GetComponentInChildren<Slider>();
        var sliderVal = go.transform.GetComponentInChildren<InputField>();
        // Percent rows: a slider at 0.35 shows "35", and typing "35" sets 0.35. Other rows show
        // the value rounded to three decimals and take typed text as is. Text that fails to parse
        // leaves the slider unchanged.
        if(_param.id == "%")
        {
            _slider.onValueChanged.AddListener((_val)=>sliderVal.text =  Math.Round(_val*100).ToString());
            sliderVal.onValueChanged.AddListener((_val)=>{if(float.TryParse(_val, out var v))_slider.value = v /100f;});
        }
        else
        {
            _slider.onValueChanged.AddListener((_val)=>sliderVal.text =  Math.Round(_val,3).ToString());
            sliderVal.onValueChanged.AddListener((_val)=>{if(float.TryParse(_val, out var v))_slider.value = v;});
        }
        mixer.GetFloat(_param.sid, out var _value);
        
        p.value = _value;
        // The range is set before the value so the slider's default 0..1 range does not clamp it;
        // the text listeners already exist, so this assignment fills the field.
        _slider.minValue = _param.minValue;
        _slider.maxValue = _param.maxValue;
        _slider.value = _value;
    
        go.transform.Find("id").GetComponent<Text>().text = _param.id;
        go.transform.Find("name").GetComponent<Text>().text = _param.sid;
        // Added after the initial value, so only later slider changes update the record and call
        // SetFloat; building a row leaves the mixer as it was.
        _slider.onValueChanged.AddListener((_val)=>p.value = _val);
        _slider.onValueChanged.AddListener((_val) => mixer.SetFloat(_param.sid, _val));
        data.data.Add(p);
    }

}
