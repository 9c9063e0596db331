using System;
using Common.VisualResources.CustomAwesomeProgressBar;
using JetBrains.Annotations;
using UI.Screens.Common;
using UI.Screens.Common.TapParticleController;
using UI.Screens.StandardClanScreen;
using UIExtension.Audio;
using UIExtension.Controllers;
using UnityEngine;
using Yarx;
using Yarx.Extentions;
using Yarx.Subjects;
using Common.LegacyAnimator;
using Common.WindowTransitioning;

namespace UI.Screens
{
///screen attributes description
[AttributeUsage ( AttributeTargets.Class, AllowMultiple = true)]
[PublicAPI]
public class UiScreen : Attribute
{
	/// <summary>
	/// Screen kind the UI manager binds this class to; AllowMultiple lets one class serve several
	/// screen types.
	/// </summary>
	public ScreenType Type { get; set; }
}
}
