/*
 * Lists body part values, with None as 0 and the default value.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace ServerData
{
	public enum BodyParts
	{
		None,
		general,
		armor,
		critical,
		flesh,
		mechanical,
		organic,
		body,
		legs,
		/// <summary>
		/// base_ ends with an underscore because base is a C# keyword.
		/// </summary>
		base_
	}
}
