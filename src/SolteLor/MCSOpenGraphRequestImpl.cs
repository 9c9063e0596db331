/*
 * Defines the request parameter contract and a no-op implementation of it. The implementation's
 * getters return a new empty dictionary or an empty id string, and its PutParam and Sync discard
 * their input.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SolteLor
{
	#region Implementation

	public abstract class MCSOpenGraphRequestImpl
	{
		public abstract Dictionary<string, string> GetParams();
		public abstract string GetRequestId();
		public abstract void PutParam(string key, string value);
		public abstract void Sync(MCSOpenGraphRequest request);

		/// <summary>
		/// Only calls the base, which is object here, so the result is the type name.
		/// </summary>
		public override string ToString()
		{
			return base.ToString();
		}
	}

	public class MCSOpenGraphRequestStubImpl : MCSOpenGraphRequestImpl
	{
		public MCSOpenGraphRequestStubImpl()
		{
		}

		public override Dictionary<string, string> GetParams()
		{
			return new Dictionary<string, string>();
		}

		public override string GetRequestId()
		{
			return string.Empty;
		}

		public override void PutParam(string key, string value)
		{
		}

		public override void Sync(MCSOpenGraphRequest request)
		{
		}
	}

	#endregion
}
