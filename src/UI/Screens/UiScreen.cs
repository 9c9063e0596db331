/*
 * Attribute that tags a screen class with its ScreenType. AllowMultiple lets one class carry
 * several screen types.
 */
using System;
using JetBrains.Annotations;
using UI.Screens.Common;
using UIExtension.Controllers;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;
using Common.LegacyAnimator;

namespace UI.Screens
{
///screen attributes description
[AttributeUsage ( AttributeTargets.Class, AllowMultiple = true)]
[PublicAPI]
public class UiScreen : Attribute
{
	public ScreenType Type { get; set; }
}
}
