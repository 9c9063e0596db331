/*
 * Money bar whose label template depends on the code: the first template entry listing the code
 * wins, otherwise the default is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerSide;
using UnityEngine;

[Serializable]
public class MoneyBarTemplateText
{
	[SerializeField]
	private string _template = "{0}<color=#2D5259>/{1}</color>";

	[SerializeField]
	private List<string> _resourceCodes = new List<string>();

	public string TextTemplate { get { return _template; } }

	public List<string> ResourceCodes { get { return _resourceCodes; } }
}

public class MoneyBarInList: MoneyBarBase
{
	[SerializeField]
	private string _defaultTextTemplate = "{0}";

	[SerializeField]
	private List<MoneyBarTemplateText> _moneyBarTemplateTexts = new List<MoneyBarTemplateText>();

	/// <summary>
	/// Template and label change before the base call, so they update even when update is false.
	/// </summary>
	public override void ChangeCode(string code, bool update = true)
	{
		MoneyBarTemplateText text = _moneyBarTemplateTexts.FirstOrDefault(template => template.ResourceCodes.Contains(code));
		_countText = text != null ? text.TextTemplate : _defaultTextTemplate;
		UpdateCountLabel();

		base.ChangeCode(code, update);
	}

	/// <summary>
	/// Left empty so the base Awake does not overwrite the chosen template with the label's text.
	/// </summary>
	protected override void Awake()
	{
	}
}
