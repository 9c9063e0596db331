/*
 * Reads highlight styling for the fight effects: a rim color plus rim power and cut values. The
 * wrapper hands its whole dictionary to Property, so the rim keys sit at the top level of the
 * highlighting object rather than under a "data" key, and only the color is nested under
 * "rimColor".
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
namespace ServerData
{
	public class HighlightingProperty : ContentEntity
	{
        public Storage Storage;
		public readonly Property Data;
		
		public HighlightingProperty(Storage storage, Dictionary<string, object> data)
		{
            this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
			Data = new Property(storage, data);
		}
		
		
		public class Property : ContentEntity
        {
            public Storage Storage;
        	public readonly Color RimColor;
			public readonly float RimPower;
			public readonly float RimCut;
            public Property(Storage storage, Dictionary<string, object> data)
			{
                this.Storage = storage;
				JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
				// Color here is the nested class below, not UnityEngine.Color, and it reads r, g
				// and b with no alpha.
				RimColor = new Color(storage, GetHash(data, "rimColor"));
				values.Get(out RimPower,"rimPower", 0f);
				values.Get(out RimCut,"rimCut", 0f);
			}
			
			
			public class Color : ContentEntity
            {
                public Storage Storage;
            	public readonly float R;
				public readonly float G;
				public readonly float B;
                public Color(Storage storage, Dictionary<string, object> data)
				{
                    this.Storage = storage;
					JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
					values.Get(out R,"r", 0f);
					values.Get(out G,"g", 0f);
					values.Get(out B,"b", 0f);
				}
            }
            
        }
        
	}
}
