/*
 * Gives subclasses reflection-based copying of their public properties to and from LiveVariables.
 * Each property becomes the key "prefix.PropertyName". A property whose type derives from this
 * class recurses with that key as the new prefix. Only long, double and string values are copied.
 * Both directions carry on after a failed property, log it, and return whether every property was
 * handled.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace Valbezo
{
	/// <summary>
	/// It is the class that serializes and deserializes a class to a LiveVariable at a specified path
	/// </summary>
	public class LiveVariablesObject
	{
		/// <summary>
		/// Compared by exact type, so int, float and bool properties are reported as unsupported.
		/// The three types listed are the ones MiniJSON produces for numbers and strings.
		/// </summary>
		private static List<Type> _supportedType = new List<Type>()
		{ 
			typeof(long),
			typeof(double),
			typeof(string),
		};

		public bool SerializeToLiveVariables(string keyInLiveVariables, LiveVariables liveVariables)
        {

            bool fullySerialized = true;

			Type type = this.GetType();
			PropertyInfo[] properties = type.GetProperties();
			foreach (PropertyInfo property in properties)
            {
				// For example, with the prefix "Game" a property named Speed maps to "Game.Speed".
				string key = keyInLiveVariables + "." + property.Name;

                Type propertyType = property.PropertyType;
                
				if(propertyType.IsSubclassOf(typeof(LiveVariablesObject)))
				{
					LiveVariablesObject value = property.GetValue(this, null) as LiveVariablesObject;
					if (value == null)
					{
						ValbezoDebug.LogWarning("[LiveVariable] " + type + ": Properties " + property.Name + " is null.");
						fullySerialized = false;
						continue;
					}

					// The recursive call comes first so that it still runs after an earlier
					// property has failed.
					fullySerialized = value.SerializeToLiveVariables(key, liveVariables) && fullySerialized;
				}
				else if(_supportedType.Contains(propertyType))
				{
					object value = property.GetValue(this, null);
					liveVariables.SetVariable(key, value);
				}
				else
				{
					ValbezoDebug.LogWarning("[LiveVariable] " + type + ": Type " + propertyType + " is not supported (For Property " + property.Name + ").");
					fullySerialized = false;
				}
            }
			if (!fullySerialized)
				ValbezoDebug.LogWarning("[LiveVariable] " + type + ": The object has not been fully deserialized. ");
            return fullySerialized;
        }


		public bool DeserializeFromLiveVariables(string objectKeyInLiveVariable)
		{
			// Reads from the variables the system currently holds.
			return DeserializeFromLiveVariables(objectKeyInLiveVariable, LiveVariablesSystem.Current);
		}

		public bool DeserializeFromLiveVariables(string objectKeyInLiveVariable, LiveVariables liveVariables)
        {
			Type type = this.GetType();
			PropertyInfo[] properties = type.GetProperties();
			bool fullDeserialized = true;
			foreach (PropertyInfo property in properties)
            {
				string key = objectKeyInLiveVariable + "." + property.Name;
				
				
				Type propertyType = property.PropertyType;
		
				if(propertyType.IsSubclassOf(typeof(LiveVariablesObject)))
				{
					// Needs a public parameterless constructor. The new object replaces the
					// property's current value even when its own deserialization is partial.
					LiveVariablesObject value = System.Activator.CreateInstance(propertyType) as LiveVariablesObject;
					fullDeserialized &= value.DeserializeFromLiveVariables(key, liveVariables);


					property.SetValue(this, value, null);
				}
				else if(_supportedType.Contains(propertyType))
				{
					object value = liveVariables.GetVariable(key);

					// A key that is missing, or whose stored value is null, leaves the property
					// unchanged and counts as a failure.
					if (value == null)
					{
						ValbezoDebug.LogWarning("[LiveVariable] " + type + ": " + key + "(property " + property.Name + ") does not exist in the LiveVariable.");
						fullDeserialized = false;
					}
					else if(!propertyType.IsInstanceOfType(value))
					{
						ValbezoDebug.LogWarning("[LiveVariable] " + type + ": try to convert variable " + property.Name + "(from LiveVariable) of type " + value.GetType() + " to type " + propertyType);
						fullDeserialized = false;
					}
					else
					{

						property.SetValue(this, value, null);
					}
				}
				else
				{
					ValbezoDebug.LogWarning("[LiveVariable] " + type + ": Type " + propertyType + " is not supported (For Property " + property.Name + ").");
					fullDeserialized = false;
				}
            }
			if (!fullDeserialized)
				ValbezoDebug.LogWarning("[LiveVariable] " + type + ": The object has not been fully deserialized. ");
			return fullDeserialized;
        }
	}
}
