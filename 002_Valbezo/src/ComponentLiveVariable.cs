using System;

/// <summary>
/// Attribute to specify a categorie for a component (MonoBehaviour)
/// Usage :
/// [ComponentLiveVariable ("Gameplay.Levels")]
/// public class LevelController : MonoBehaviour {
///     [LiveVariable] public UnityLiveVariableFloat scrollSpeed; // Use the name of the variables as key
///     [LiveVariable ("tit0")] public UnityLiveVariableInt titi; // Use a custom key as key
/// }
/// </summary>
public class ComponentLiveVariable : Attribute
{
    /// <summary>
    /// The category is a dotted path, such as "Gameplay.Levels".
    /// </summary>
    public readonly string Category;
    
    public ComponentLiveVariable(string category)
    {
        Category = category;
    }
}
