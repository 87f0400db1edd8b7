/*
 * Holds an element's prerequisites and reports whether all are met, either live or against a
 * virtual shop save, with gameplay-only ones optionally skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valbezo
{
	public abstract class DependentElement
	{
		private List<Dependency> _dependencies;

		/// <summary>
		/// Wraps the live list instead of copying it, so later adds and removes show through a
		/// collection already handed out.
		/// </summary>
		public virtual ReadOnlyCollection<Dependency> Dependencies
		{
			get
			{
				return new ReadOnlyCollection<Dependency>(this._dependencies);
			}
		}

		public DependentElement()
		{
			this._dependencies = new List<Dependency>();
		}

		public virtual bool DependenciesAreSatisfied(bool ignoreGameplayDependencies = false)
		{
			foreach (Dependency dependency in this._dependencies)
			{
				// Skipped gameplay dependencies count as met, and an empty list yields true.
				if (!ignoreGameplayDependencies || !dependency.IsGameplayDependency)
				{
					if (!dependency.IsDependencySatisfied())
					{
						return false;
					}
					continue;
				}
			}
			return true;
		}

		public virtual bool CheckDependencyIntegrity()
		{
			// Drops every dependency that fails its own check and returns true only when at least
			// one was removed.
			return this._dependencies.RemoveAll((Dependency dependency) => !dependency.CheckIntegrity()) > 0;
		}

		public bool AddDependency(Dependency dependency)
		{
			if (dependency != null)
			{
				this._dependencies.Add(dependency);
				return true;
			}
			return false;
		}

		public virtual void RemoveDependency(Dependency dependency)
		{
			this._dependencies.Remove(dependency);
		}

		public virtual Dependency FindDependency(Predicate<Dependency> match)
		{
			return this._dependencies.Find(match);
		}

		public virtual bool DependenciesAreVirtuallySatisfied(VirtualShopSave save, bool ignoreGameplayDependencies)
		{
			// Same rule as the live check: a skipped gameplay dependency passes without being
			// evaluated.
			return this._dependencies.TrueForAll((Dependency dependency) => (ignoreGameplayDependencies && dependency.IsGameplayDependency) || dependency.IsDependencyVirtuallySatisfied(save));
		}
	}
}
