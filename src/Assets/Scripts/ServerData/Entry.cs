/*
 * Describes one admin-configured field and derives the variable names used for it in generated
 * server data code. VariableName comes from AdminLabel on first read unless it was set.
 * ToStringVariableName chooses between that name and an underscore-prefixed form, based on
 * AdminDataType and AdminData.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace Assets.Scripts.ServerData
{
    internal class Entry
    {
        internal string VariableTypeName;
        private string _variableName;
        internal string TypeName;

        internal string VariableName
        {
            get
            {
                // The name is derived once from AdminLabel and cached; assigning null through the
                // setter makes the next read derive it again.
                if (_variableName == null)
                {
                    _variableName = ServerDataGenerator.VariableName(AdminLabel);
                }
                return _variableName;
            }
            set { _variableName = value; }
        }

        internal Dictionary<string, object> AdminData;
        internal string AdminDataType;
        internal int AdminId;
        internal string AdminLabel;
        internal string AdminTitle;
        internal  bool IsSettings;
        internal  bool IsCustom;

        internal string ToStringVariableName
        {
            get 
            {
                // The order of checks is: object and index types take the underscore form, then a
                // non-empty ToStringVarName, then the link rules below, and otherwise the plain
                // VariableName.
                if (AdminDataType == "object" || AdminDataType == "index")
                {
                    return "_" + VariableName;
                }
                if (!String.IsNullOrEmpty(ToStringVarName))
                {
                    return ToStringVarName;
                }
                if (AdminDataType == "link" || AdminDataType == "link_product" || AdminDataType == "elink")
                {
                    if (AdminData != null && AdminData.ContainsKey("link_id"))
                    {
                        var link_id = JsonUtils.JsonGetInt("link_id", AdminData);
                        var multiple = JsonUtils.JsonGet("multiple", AdminData, "");
                        if (multiple == "on")
                        {
                            return "_" + VariableName;
                        }
                        var toStringType = JsonUtils.JsonGet<string>("value_field", AdminData, null);
                        // Example: with VariableName "item", a link whose value_field is missing
                        // or "id" yields "_item", while value_field "title" falls through to
                        // "item".
                        if (toStringType == null || (toStringType != null && toStringType == "id"))
                        {
                            return "_" + VariableName;
                        }
                    }
                }
                return VariableName;
            }
        }
        internal string ToStringVarName = "";
        internal TemplateEntry IndexTemplate;
        internal Entry IndexParam;

        /// <summary>
        /// Appends an underscore, so "count" becomes "count_".
        /// </summary>
        public static String LocalParamName(String label)
        {
            return label + "_";
        }
    }

}
