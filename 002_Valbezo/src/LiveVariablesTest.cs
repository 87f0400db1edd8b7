/*
 * Loads a JSON text asset from Resources into a LiveVariables store when the component starts,
 * then runs a test each time one of three keys is pressed. Space logs the store's categories,
 * variable names and contents. Delete fills a Monster from the "Monster1" entry. A calls a method
 * with an empty body. All the tests read the single _liveVariables field, and Update skips them
 * while that field is still null.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;



[ComponentLiveVariable("Gameplay.Levels")]
public class LiveVariablesTest : MonoBehaviour
{
    private class LiveVariablesColor : LiveVariablesObject
    {
        public long Red { get; set; }
        public long Green { get; set; }
        public long Blue { get; set; }
    }

    private class Monster : LiveVariablesObject
    {
        public long LifeMax { get; set; }
        public long Damage{ get; set; }
        public string Name { get; set; }
        public double Speed { get; set; }
        public LiveVariablesColor Color { get; set; }

        public override string ToString()
        {
            return  "LifeMax:  " + LifeMax + "\n"
                    + "Damage: " + Damage + "\n"
                    + "Name: " + Name + "\n"
                    + "Speed: " + Speed;
        }
    }

	[LiveVariable] public UnityLiveVariableFloat testFloat;
    [LiveVariable] public UnityLiveVariableInt testInt;
    [LiveVariable] public UnityLiveVariableString testString;
    [LiveVariable] public UnityLiveVariableBool testBool;

    LiveVariables _liveVariables;

	[SerializeField] string _resourcePath = "TestLiveVariables.json";


	/// <summary>
	/// Resources.Load returns null when nothing is found at the path. The .text access then throws
	/// inside Start, so _liveVariables stays null and the checks in Update keep the tests from
	/// running.
	/// </summary>
	LiveVariables CreateLiveVariableFromResource(string sResourcePath)
	{
		TextAsset txtAsset = (TextAsset)Resources.Load(sResourcePath);
		return new LiveVariables(txtAsset.text);
	}

	void Start ()
	{
		_liveVariables = CreateLiveVariableFromResource(_resourcePath);
	}

	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Space) && _liveVariables != null)
		{
			Test();
		}

        if (Input.GetKeyDown(KeyCode.Delete) && _liveVariables != null)
        {
            TestObject();
        }

        if (Input.GetKeyDown(KeyCode.A) && _liveVariables != null)
        {
            TestLiveVariableFloat();
        }
	}

    void TestLiveVariableFloat()
    {
    }

	void Test()
	{
		Debug.Log("LiveVariableContent: ");
		Debug.Log(_liveVariables);
		_liveVariables.LogCategoriesNameByCategory();
		_liveVariables.LogVariablesNameByCategory();
		Debug.Log(string.Empty);

		List<string> result = _liveVariables.GetVariablesNameInCategory("Player");
		string s = "";
		foreach (string str in result)
		{
			s += str + "\n";
		}
		Debug.Log("Player Variables: \n" + s);

		// "./" is passed here to list the top-level categories, as the log label below names them.
		result = _liveVariables.GetCategoriesNameInCategory("./");
		s = "";
		foreach (string str in result)
		{
			s += str + "\n";
		}
		Debug.Log("Root categories: \n" + s);
		Debug.Log(string.Empty);

		// The second argument is a recursion flag. As the log labels show, false lists only
		// Player.Inventory's own entries, while the later call with true also takes in Player's
		// sub-categories.
		Dictionary<string, object> content = _liveVariables.GetCategoryContent("Player.Inventory", false);
		s = ToStringContent(content);
		Debug.Log("Inventory Content: \n" + s);

		content = _liveVariables.GetCategoryContent("Player", true);
		s = ToStringContent(content);
		Debug.Log("Player Content (recursively): \n" + s);

		content = _liveVariables.GetAllContent();
		s = ToStringContent(content);
		Debug.Log("All Content: \n" + s);
		Debug.Log(string.Empty);
	}

    /// <summary>
    /// Flattens a possibly nested content dictionary into key and value lines. It recurses into
    /// every value that is itself a Dictionary&lt;string, object&gt;, and the keys of those nested
    /// entries are not printed. For example, {Player: {Life: 3, Name: Hero}} gives the two lines
    /// "Life: 3" and "Name: Hero".
    /// </summary>
    string ToStringContent(Dictionary<string, object> content)
    {
        string s = string.Empty;
        foreach (var pair in content)
        {
            var value = pair.Value as Dictionary<string, object>;
            if(value != null)
            {
                s += ToStringContent(value);
            }
            else
            {
                s += pair.Key + ": " + pair.Value + "\n";
            }
            
        }
        return s;
    }

    void TestObject()
    {
        Monster monster = new Monster();
        monster.DeserializeFromLiveVariables("Monster1", _liveVariables);
        Debug.Log(monster);
    }
}
