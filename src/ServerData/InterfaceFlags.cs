/*
 * Reads one interface flag record (an id, a code string with \n sequences turned into line breaks,
 * and an integer flag) from a JSON dictionary.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
namespace ServerData
{
	public class InterfaceFlags : ContentEntity
	{
        public Storage Storage;
		public readonly int Id;
		public readonly string Code;
		public readonly int Flag;
		
		public InterfaceFlags(Storage storage, Dictionary<string, object> data)
		{
            this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
			values.Get(out Id,"id", 0);
			Code = values.GetString("code", string.Empty).Replace("\\n", "\n");
			values.Get(out Flag,"flag", 0);
		}
	}
}
