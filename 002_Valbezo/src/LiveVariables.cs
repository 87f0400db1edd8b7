/*
 * Stores settings as a flat map from dotted keys such as "Game.Speed" to values, plus two indexes
 * from each category path to the names of its variables and its subcategories. PatchWithDictionary
 * walks nested JSON objects and turns each leaf into a dotted key through SetVariable. When a key
 * is new, InternalAddVariable registers each segment of its path in the indexes.
 * GetCategoryContent walks those indexes back into nested dictionaries, which lets
 * CreateJSONString rebuild the original nesting. Loading again merges: keys in the new data
 * overwrite old values, and all other keys stay.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
/// <summary>
/// Class that contains all the variable that are load from the build config file.
/// </summary>
public class LiveVariables : IEnumerable<KeyValuePair<string, object>>
{
	#region Literals
	/// <summary>
	/// The name of the root category for variable not defined in any category.
	/// </summary>
	public const string ROOT_CATEGORY = "./";
	/// <summary>
	/// The character that separate the path to find in which category a variable is.
	/// </summary>
	public const char PATH_SEPARATOR = '.';
	#endregion
	
	#region Constructors
	/// <summary>
	/// Constructor with Json string.
	/// </summary>
	/// <param name="json">The string that contains the new Live variables in json.</param>
	public LiveVariables(string json)
	{
        // For JSON that cannot be read as an object, the warning is logged and the instance stays
        // empty, because the maps are created by their field initializers.
        LoadFromJSONAsString(json);
	}

    /// <summary>
    /// Constructor with a dictionary.
    /// </summary>
    /// <param name="data">The dictionary that contains the new Live variables.</param>
    public LiveVariables(Dictionary<string, object> data)
    {
        // An empty prefix makes top-level keys come out as "Lives" rather than ".Lives".
        PatchWithDictionary(string.Empty, data);
    }
    /// <summary>
    /// Copy Constructor.
    /// </summary>
    /// <param name="copy">The object to copy.</param>
    public LiveVariables(LiveVariables copy)
	{
		_categoriesNameByCategory   = new Dictionary<string, List<string>>(copy._categoriesNameByCategory);
		_variablesNameByCategory    = new Dictionary<string, List<string>>(copy._variablesNameByCategory);
		_variableDictionary         = new Dictionary<string, object>(copy._variableDictionary);
		foreach (var pair in copy._categoriesNameByCategory)
			_categoriesNameByCategory[pair.Key] = new List<string>(pair.Value);
		foreach (var pair in copy._variablesNameByCategory)
			_variablesNameByCategory[pair.Key] = new List<string>(pair.Value);
	}

	/// <summary>
	/// Default constructor.
	/// </summary>
	public LiveVariables()
	{
		_categoriesNameByCategory = new Dictionary<string, List<string>>();
		_variablesNameByCategory = new Dictionary<string, List<string>>();
		_variableDictionary = new Dictionary<string, object>();
	}
	#endregion

	#region Member
    /// <summary>
    /// The dictionary of all the variables contained in this livevariables and their name as key.
    /// </summary>
    private Dictionary<string, object> _variableDictionary = new Dictionary<string, object>();
    /// <summary>
    /// The dictionary of all the variables name contained in each category.
    /// </summary>
    private Dictionary<string, List<string>> _variablesNameByCategory = new Dictionary<string, List<string>>();
    /// <summary>
    /// The dictionary of all the categories name contained in each category.
    /// </summary>
    private Dictionary<string, List<string>> _categoriesNameByCategory = new Dictionary<string, List<string>>();
	#endregion

	#region enumerable
	/// <summary>
	/// Enumeration yields the flat dotted keys with their leaf values, not the nested structure.
	/// </summary>
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return _variableDictionary.GetEnumerator();
	}
	IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
	{
		return _variableDictionary.GetEnumerator();
	}
	#endregion
	#region getter

    /// <summary>
    /// Return the value of the variable int the livevariable. Return null if the variable does not exist.
    /// </summary>
    /// <param name="key"> The name of the variable (contained with their categories delimited by dots)</param>
    /// <returns>The value of the variable if it was found. Null otherwise</returns>
    public object GetVariable(string key)
    {
        // Returns null both for a missing key and for a key stored with a null value.
        // IsVariableExist tells the two apart.
        if (!_variableDictionary.ContainsKey(key))
            return null;

        return _variableDictionary[key];
    }

    public bool IsVariableExist(string key)
    {
        return _variableDictionary.ContainsKey(key);
    }

    /// <summary>
    /// Return the value of the variable int the livevariable. Return default(type) if the variable does not exist.
    /// </summary>
    /// <param name="key"> The name of the variable (contained with their categories delimited by dots)</param>
    /// <returns>The value of the variable if it was found. Default(Type) otherwise</returns>
    public T GetVariable<T>(string key)
    {
        if (_variableDictionary.ContainsKey(key))
        {
            object value = _variableDictionary[key];
            // The test needs the exact boxed type. MiniJSON reads whole numbers as long, so a
            // stored 3 read with T = int fails the test and yields 0.
            if (value is T)
                return (T) value;
        }

        return default(T);
    }

    /// <summary>
    /// Return the value of the variable int the livevariable. Return the value of variable if found.
    /// </summary>
    /// <param name="key"> The name of the variable (contained with their categories delimited by dots)</param>
    /// <param name="value"> The value of the variable if it is found.</param>
    /// <returns>True if the variable was found with the requested type. False otherwise</returns>
    public bool GetVariable<T>(string key, out T value)
    {
        if (_variableDictionary.ContainsKey(key))
        {
            object tmp = _variableDictionary[key];
            // Follows the same exact-type rule as the single-argument version. A type mismatch
            // returns false even though the key exists.
            if(tmp is T)
            {
                value = (T)tmp;
                return true;
            }
        }

        value = default(T);
        return false;
    }

    /// <summary>
    /// Return the list of the variables names that are in this category. Null if there is no variable in this category.
    /// Don't edit this list, copy it first.
    /// </summary>
    /// <param name="category"> The name of the category in which the variables are. Example: “Movie.StarringMoviePopup” </param>
    /// <returns> The list of the variables names.</returns>
    public List<string> GetVariablesNameInCategory(string category)
    {
        if (!_variablesNameByCategory.ContainsKey(category) || _variablesNameByCategory[category] == null)
            return null;

        return _variablesNameByCategory[category];
    }

    /// <summary>
    ///  Return the list of categories names that are in this category. Null if there are no categories in this category.
    ///  Don't edit this list, copy it first.
    /// </summary>
    /// <param name="category"> The name of the category in which the variables are. Example: “Movie.StarringMoviePopup” </param>
    /// <returns>The list of the categories names.</returns>
    public List<string> GetCategoriesNameInCategory(string category)
    {
        if (!_categoriesNameByCategory.ContainsKey(category) || _categoriesNameByCategory[category] == null)
            return null;

        return _categoriesNameByCategory[category];
    }

    /// <summary>
    /// Return a dictionary of all the variables by name in this category.
    /// </summary>
    /// <param name="category"> The name of the category in which the variables are. Example: “Movie.StarringMoviePopup” </param>
    /// <param name="includeSubcategories"> Include the variables in the sub category too. </param>
    /// <returns>The dictionary of all the variables alonside their name as key.</returns>
    public Dictionary<string, object> GetCategoryContent(string category, bool includeSubcategories)
    {
        // Builds one level, keyed by the last path segment. Given "Game.Speed" = 2 and subcategory
        // "Game.City", category "Game" gives {"Speed": 2, "City": {...}}.
        var dict = new Dictionary<string, object>();
        List<string> variablesName = GetVariablesNameInCategory(category);
        List<string> categoriesName = GetCategoriesNameInCategory(category);

        if (variablesName != null)
        {
			foreach (string variableName in variablesName)
			{
				object variable = GetVariable(variableName);
				// Variables stored with a null value are left out, because GetVariable returns
				// null for them.
				if (variable != null)
				{
					string[] path = GetPathFromKey(variableName);
					string keyInCategory = path[path.Length - 1];
					dict.Add(keyInCategory, variable);
				}
			}
        }

        if (includeSubcategories && categoriesName != null)
        {
			foreach (string categoryName in categoriesName)
			{
				// Recurses with includeSubcategories set, so every level below is included
				// whatever the caller passed for deeper levels.
				Dictionary<string, object> subCategoryDict = GetCategoryContent(categoryName, true);
				string[] path = GetPathFromKey(categoryName);
				string keyInCategory = path[path.Length - 1];
				dict[keyInCategory] = subCategoryDict;
			}
        }
        return dict;
    }

    /// <summary>
    /// Return a dictionary of all the variables and category by name in the root category.
    /// The dictionary returned recursively link to dictionary of categories.
    /// The struction and name are the same than in the live variable file.
    /// </summary>
    /// <returns>The dictionary of all the variables of the root category alongside their name as key and all the categories alongside their name as key.</returns>
    public Dictionary<string, object> GetAllContent()
    {
        // Starting at ROOT_CATEGORY works because InternalAddVariable files every first segment
        // under that key.
        return GetCategoryContent(ROOT_CATEGORY, true);
    }
    #endregion
	#region setters
    /// <summary>
    /// True if the LiveVariables contains no variable.
    /// </summary>
	public bool Empty{get {return _variableDictionary.Count == 0;}}

    /// <summary>
    /// Number of variable that are defined.
    /// </summary>
	public int Count {get {return _variableDictionary.Count;}}

    /// <summary>
    /// Set or add a new variable into the live variable
    /// </summary>
    /// <param name="key"> The name of the variable (contained with their categories delimited by dots)</param>
    /// <param name="variable">The value of of the variable.</param>
    /// <returns> True if a variable has been replaced, false if a new variable has been added.</returns>
    public bool SetVariable(string key, object variable)
    {
        // An empty key is refused with a warning, and the method returns false, the same as it
        // does for an added variable.
        if (key == string.Empty)
        {
            ValbezoDebug.LogWarning("[LiveVariables] LiveVariables: try to add a variable with empty key.");
            return false;
        }

        // Only a new key touches the indexes. Replacing a value leaves them as they are, because
        // the key is already registered.
        if (!_variableDictionary.ContainsKey(key))
        {
            InternalAddVariable(key, variable);
            return false;
        }
        else
        {
            _variableDictionary[key] = variable;
            return true;
        }
    }

    private void InternalAddVariable(string key, object variable)
    {
        _variableDictionary.Add(key, variable);

        string[] path = GetPathFromKey(key);

        // A key with no separator is filed directly as a variable of the root category.
        if (path.Length == 1)
        {
            InternalAddNameForCategory(_variablesNameByCategory, ROOT_CATEGORY, key);
        }
        else
        {

            // Trace for "Game.City.Speed": "Game" is added to the categories under "./",
            // "Game.City" to the categories under "Game", and finally "Game.City.Speed" to the
            // variables under "Game.City".
            string categoryName = ROOT_CATEGORY;
            for (int i = 0; i < path.Length; ++i)
            {
                string segment = path[i];
                string fullpath = (i == 0) ? segment : categoryName + PATH_SEPARATOR + segment;
                // Only the last segment names a variable; every earlier prefix names a category.
                Dictionary<string, List<string>> dict = (i == path.Length - 1) ? _variablesNameByCategory : _categoriesNameByCategory;

                InternalAddNameForCategory(dict, categoryName, fullpath);
                categoryName = fullpath;
            }

        }

    }
    /// <summary>
    /// Adds a name under a category only once. The first name creates the category's list with
    /// capacity 1.
    /// </summary>
    private void InternalAddNameForCategory(Dictionary<string, List<string>> nameForCategoryDict, string category, string variableName)
    {
        if (nameForCategoryDict.ContainsKey(category))
        {
            if (!nameForCategoryDict[category].Contains(variableName))
                nameForCategoryDict[category].Add(variableName);
        }
        else
        {
            List<string> subInCategory = new List<string>(1);
            subInCategory.Add(variableName);
            nameForCategoryDict.Add(category, subInCategory);
        }
    }

    /// <summary>
    /// Joins segments with the separator, so ["Game", "Speed"] gives "Game.Speed". It needs at
    /// least one segment, because the last one is read without a check.
    /// </summary>
    private string FlattenPath(params string[] path)
    {
        string fullpath = string.Empty;
        for (var i = 0; i < path.Length - 1; ++i)
        {
            string currentPath = path[i];
            fullpath += currentPath + PATH_SEPARATOR;
        }

        fullpath += path[path.Length - 1];
        return fullpath;
    }
    private string[] GetPathFromKey(string key)
    {
        // "Game.City.Speed" splits into three segments; a key with no separator yields one.
        return key.Split(PATH_SEPARATOR);
    }

    #endregion //setter

    #region serialization
    public string CreateJSONString()
    {
        // Serializes the nested view, not the flat map, so the output has the same shape as a
        // loaded file.
        var dict = GetAllContent();
        return Json.Serialize(dict);
    }

    /// <summary>
    /// Load the LiveVariable from the json string in argument
    /// </summary>
    /// <param name="json">The json string that contains the new Live variables.</param>
    public void LoadFromJSONAsString(string json)
    {
        // The cast also turns down a top-level JSON array. In both cases the current contents are
        // left unchanged.
        var dict = Json.Deserialize(json) as Dictionary<string, object>;
        if (dict == null)
        {
            ValbezoDebug.LogWarning("[LiveVariables] LiveVariables: the json string could not be read as a dictionary.");
            return;
        }
        PatchWithDictionary(string.Empty, dict);
    }

    //This function create or modify the variables in the live variable, the variable contained in the dictionary will need to
    //be in the same category as the value of the parameter category. See exemple.
    // Example:
    // category = Game.CityManager
    //   "Building1": {
    //       "Name": "Building1",
    //       "CashSiphon": 0,
    //       "CashParTime": 5,
    //       "Unlocked":"City.Unlocked"
    //   }
    // dictionary = Dictionary:
    //          "Building1": {
    //              Dictionary:
    //                  Name : "Building1",
    //                  CashSiphon : 0,
    //                  CashParTime : 5,
    //                  Unlocked: "City.Unlocked"
    //          }
    public void PatchWithDictionary(string category, Dictionary<string, object> dictionary)
    {
        // Merges rather than replaces. With a base of {"Game":{"Speed":1,"Lives":3}}, the patch
        // {"Game":{"Speed":2}} leaves Game.Speed at 2 and Game.Lives at 3.
        foreach (var node in dictionary)
        {
            var path = category == string.Empty ? node.Key : category + PATH_SEPARATOR + node.Key;
            // Only JSON objects are recursed into. Arrays, numbers, strings and null are stored as
            // the value of the dotted key.
            if (node.Value is Dictionary<string, object>)
            {
                PatchWithDictionary(path, node.Value as Dictionary<string, object>);
            }
            else
            {
                SetVariable(path, node.Value);
            }
        }
    }

    #endregion

    #region override
    public override string ToString()
	{
		// Lists the flat dotted keys one per line, not the nested structure.
		string str = "Flatten Content\n";
		foreach(var variable in _variableDictionary)
		{
			str += variable.Key + ": " + variable.Value + "\n";
		}
		
		return str;
	}

	#endregion


	#region debug

    /// <summary>
    /// Log all the categories in all categories. (used for debug)
    /// </summary>
    public void LogCategoriesNameByCategory()
	{
		// Prints every category key followed by the full paths of its subcategories.
		string log = "categoriesNameByCategory: \n";
		foreach(var category in _categoriesNameByCategory)
		{
			log += category.Key + " contains: \n";
			
			foreach(var subCategory in category.Value)
			{
				log += "\t" + subCategory + "\n";
			}
		}
		ValbezoDebug.Log(log);
	}

    /// <summary>
    /// Log all the variables in all categories. (used for debug)
    /// </summary>
	public void LogVariablesNameByCategory()
	{
		// Prints every category key followed by the full dotted keys of its variables.
		string log = "variableNameByCategory: \n";
		foreach(var category in _variablesNameByCategory)
		{
			log += category.Key + " contains: \n";
			
			foreach(var variable in category.Value)
			{
				log += "\t" + variable + "\n";
			}
		}
		ValbezoDebug.Log(log);
	}

    #endregion

}
