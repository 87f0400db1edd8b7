/*
 * Makes the dependencies the shop catalogue names under "Dependancies": gameplay, item, noItem,
 * adds and or.
 */
namespace Valbezo
{
	public static class DependencyFactory
	{
		public static Dependency CreateGameplayDependency(string conditionName)
		{
			return new GameplayDependency(conditionName);
		}

		public static Dependency CreateItemDependency(string itemName)
		{
			return new ItemDependency(itemName);
		}

		public static Dependency CreateNoItemDependency(string itemName)
		{
			return new NoItemDependency(itemName);
		}

		public static Dependency CreateAddsDependency()
		{
			return new AddsDependency();
		}

		/// <summary>
		/// A group without a nested "Dependancies" object arrives as null and becomes an empty
		/// group (never met).
		/// </summary>
		public static Dependency CreateOrDependency(bool gameplay, Dependency[] dependencies)
		{
			return new OrDependency(gameplay, dependencies ?? new Dependency[0]);
		}
	}
}
