/*
 * Bundles a name, the lcName field and a GenericGetter into one value.
 */
using fastJSON.Reflection;

namespace fastJSON
{
	internal struct Getters
	{
		public string Name;
		public string lcName;
		public GenericGetter Getter;
	}
}
