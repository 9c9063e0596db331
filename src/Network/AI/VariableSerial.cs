/*
 * Serialized parameter and amount that Blackboard.InitVariables adds.
 */
using System;

namespace Network.AI
{
	[Serializable]
	public class VariableSerial  
	{
		public Blackboard.Parameters Parameter;
		public int Value;
	}
}
