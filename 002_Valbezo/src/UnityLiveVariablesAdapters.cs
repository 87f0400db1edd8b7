/*
 * Each wrapper holds a key set in the Unity inspector. On every GetValue call it looks the value
 * up again in LiveVariablesSystem.Current, so a change in the store appears on the next read.
 */
using System;
using UnityEngine;
using Valbezo;


[Serializable]
public class UnityLiveVariableFloat : IUnityLiveVariable<float>
{
    [SerializeField] string _liveVariableKey;

    public float GetValue()
    {
        // JSON gives a double, or a long for a whole number; either is narrowed to float, and a
        // missing key gives 0.
        return Convert.ToSingle(LiveVariablesSystem.Current.GetVariable(_liveVariableKey));
    }
}

[Serializable]
public class UnityLiveVariableInt : IUnityLiveVariable<int>
{
    [SerializeField] string _liveVariableKey;

    public int GetValue()
    {
        // The value is fetched as a 64-bit integer and cast to int. In the default unchecked
        // context, a value beyond the int range keeps only its low 32 bits.
        return (int)LiveVariablesSystem.Current.GetVariable<Int64>(_liveVariableKey);
    }
}

[Serializable]
public class UnityLiveVariableString : IUnityLiveVariable<string>
{
    [SerializeField] string _liveVariableKey;

    public string GetValue()
    {
        return LiveVariablesSystem.Current.GetVariable<string>(_liveVariableKey);
    }
}

[Serializable]
public class UnityLiveVariableBool : IUnityLiveVariable<bool>
{
    [SerializeField] string _liveVariableKey;

    public bool GetValue()
    {
        return LiveVariablesSystem.Current.GetVariable<bool>(_liveVariableKey);
    }
}
