/*
 * Holds integer AI variables keyed by Parameters, creating each on first use. ChangeValue adds to
 * the stored value instead of replacing it, so each InitVariables call adds its serialized values
 * again. Reset zeroes values but keeps the variables.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Network.AI
{
	public class Blackboard 
	{
		public enum Parameters
		{
			None,
			Parameter1,
			Parameter2,
			Parameter3,
			Parameter4,
		};

		public enum Condition
		{
			Less,
			Equal,
			Greater,
			LessOrEqual,
			GreaterOrEqual
		}

		public class Variable
		{
			public Blackboard.Parameters Parameter { get; private set; }
			public int Value { get; set; }
			 
			public Variable(Parameters paremeter, int value = 0)
			{
				Parameter = paremeter;
				Value = value;
			}

			public void Reset()
			{
				Value = 0;
			}
		}

		private List<Variable> _variables = new List<Variable>();

		public List<Variable> Variables
		{
			get { return _variables; }
		}

		public void InitVariables(VariableSerial[] variables)
		{
			if (variables != null)
			{
				foreach (VariableSerial item in variables)
				{
					ChangeValue(item.Parameter, item.Value);
				}
			}
		}

		public void Reset()
		{
			for (int i = 0; i < Variables.Count; ++i)
			{
				Variables[i].Reset();
			}
		}

		public int ChangeValue(Parameters paremeter, int value)
		{
			Variable variable = GetVariable(paremeter);
			// A variable at 3 changed by -1 becomes and returns 2.
			variable.Value += value;

			return variable.Value;
		} 

		private Variable GetVariable(Parameters paremeter)
		{
			// Variables are created only when absent, so the list holds at most one per parameter.
			Variable variable = _variables.Find(delegate(Variable item) { return item.Parameter == paremeter; });

			if (variable == null)
			{
				variable = new Variable(paremeter);
				_variables.Add(variable);
			}

			return variable;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Prints one line per variable, such as "Parameter1 2".
			Variables.ForEach(delegate (Variable item) { sb.AppendLine(string.Format("{0} {1}", item.Parameter, item.Value)); });

			return sb.ToString();
		}
	}
}
