/*
 * A set of PoolSize copies of one prefab, made under an owner object when the pool starts and
 * reused: GetInstance hands out a free copy (null when none is left), DisposeInstance gives it
 * back. Each copy is initialized once when made, activated when handed out and deactivated when
 * given back, by the functions given to Start (activator and deactivator may be null). Each copy
 * carries an AutoDisposablePooledObject pointing back at its pool. Raising PoolSize after Start
 * makes the missing copies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Pool
{
	public delegate void Initializer(GameObject go);
	public delegate GameObject Instantiator(GameObject prefab);

	#region Inspector
	[SerializeField]
	private GameObject _prefab = null;
	[SerializeField]
	private int _poolSize = 1;
	#endregion

	#region Data
	private bool _started = false;
	private GameObject _owner;
	private Instantiator _instantiator;
	private Initializer _initializer;
	private Initializer _activator;
	private Initializer _deactivator;
	private int _instanceCount = 0;
	private Queue<GameObject> _freeInstances = new Queue<GameObject>();
	private List<GameObject> _usedInstances = new List<GameObject>();

	public GameObject Prefab
	{
		get { return _prefab; }
	}

	public int PoolSize
	{
		get { return _poolSize; }
		set
		{
			_poolSize = value;
			if (_started)
			{
				Fill();
			}
		}
	}
	#endregion

	#region Basic functions
	public static void ActivateBasicFunction(GameObject go)
	{
		go.SetActive(true);
	}

	public static void DeactivateBasicFunction(GameObject go)
	{
		go.SetActive(false);
	}

	public static GameObject InstanciateBasicFunction(GameObject prefab)
	{
		return (GameObject)UnityEngine.Object.Instantiate(prefab);
	}
	#endregion

	#region Start
	public void Start(GameObject owner, Initializer initializer, Initializer activator, Initializer deactivator)
	{
		Start(owner, InstanciateBasicFunction, initializer, activator, deactivator);
	}

	public void Start(GameObject owner, Instantiator instantiator, Initializer initializer, Initializer activator, Initializer deactivator)
	{
		_owner = owner;
		_instantiator = instantiator;
		_initializer = initializer;
		_activator = activator;
		_deactivator = deactivator;
		_started = true;
		Fill();
	}

	private void Fill()
	{
		while (_instanceCount < _poolSize)
		{
			GameObject instance = _instantiator(_prefab);
			instance.transform.parent = _owner.transform;
			AutoDisposablePooledObject autoDisposable = instance.GetComponent<AutoDisposablePooledObject>();
			if (autoDisposable == null)
			{
				autoDisposable = instance.AddComponent<AutoDisposablePooledObject>();
			}
			autoDisposable.ThePool = this;
			_instanceCount++;
			if (_initializer != null)
			{
				_initializer(instance);
			}
			_freeInstances.Enqueue(instance);
		}
	}
	#endregion

	#region Use
	public GameObject GetInstance()
	{
		if (_freeInstances.Count == 0)
		{
			return null;
		}
		GameObject instance = _freeInstances.Dequeue();
		_usedInstances.Add(instance);
		if (_activator != null)
		{
			_activator(instance);
		}
		return instance;
	}

	public void DisposeInstance(GameObject instance)
	{
		if (!_usedInstances.Remove(instance))
		{
			ValbezoDebug.LogWarning("[Pool] " + (instance != null ? instance.name : "null") + " is not in use in the pool of " + (_prefab != null ? _prefab.name : "null"));
			return;
		}
		if (_deactivator != null)
		{
			_deactivator(instance);
		}
		_freeInstances.Enqueue(instance);
	}

	/// <summary>
	/// Gives back every instance in use for which the condition holds.
	/// </summary>
	public void DisposeAll(Predicate<GameObject> condition)
	{
		foreach (GameObject instance in _usedInstances.ToArray())
		{
			if (condition(instance))
			{
				DisposeInstance(instance);
			}
		}
	}
	#endregion
}
