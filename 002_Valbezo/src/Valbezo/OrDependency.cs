/*
 * Groups alternative prerequisites so that meeting any one of them satisfies the whole group, live
 * or in a virtual save.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valbezo
{
	public class OrDependency : Dependency
	{
		private bool _treatAsGameplayDependency;

		private List<Dependency> _subDependencies = new List<Dependency>();

		public OrDependency(bool gameplay, params Dependency[] dependencies)
		{
			this._treatAsGameplayDependency = gameplay;
			this._subDependencies.Clear();
			this._subDependencies.AddRange(dependencies);
		}

		public List<Dependency> SubDependencies
		{
			get
			{
				// Hands out a copy, so edits to it leave the alternatives unchanged.
				return new List<Dependency>(this._subDependencies);
			}
		}

		public override bool IsDependencySatisfied()
		{
			// With no alternatives, Any returns false, so an empty group is never met.
			return this._subDependencies.Any((Dependency dep) => dep.IsDependencySatisfied());
		}

		public override bool IsDependencyVirtuallySatisfied(VirtualShopSave virtualSave)
		{
			return this._subDependencies.Any((Dependency dep) => dep.IsDependencyVirtuallySatisfied(virtualSave));
		}

		public override bool CheckIntegrity()
		{
			// One broken alternative fails the whole group, so DependentElement's integrity pass
			// removes the entire group.
			return this._subDependencies.All((Dependency dep) => dep.CheckIntegrity());
		}

		public override bool IsGameplayDependency
		{
			get
			{
				// An empty group counts as gameplay, because All is true on no elements.
				return this._treatAsGameplayDependency || this._subDependencies.All((Dependency dep) => dep.IsGameplayDependency);
			}
		}
	}
}
