/*
 * Declares four Lunar Console variables: three text fields that default to empty and a Detailed
 * switch that defaults to false.
 */
using LunarConsolePlugin;

namespace UI
{
	[CVarContainer]
	public static class LunarVariables
	{
		public static readonly CVar GameObjectName = new CVar("GameObject Name", string.Empty);
		
		public static readonly CVar TypeName = new CVar("Type Name", string.Empty);

		public static readonly CVar FieldName = new CVar("Field Name", string.Empty);
		
		public static readonly CVar Detailed = new CVar("Detailed", false);
	}
}
