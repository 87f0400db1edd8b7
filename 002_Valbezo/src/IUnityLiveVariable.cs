/// <summary>
/// Exposes a current value of type T through GetValue.
/// </summary>
public interface IUnityLiveVariable<T>
{
    T GetValue();
}
