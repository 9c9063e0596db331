/*
 * Lists the current user's saved dumps as pooled buttons, lets the tester export the current user
 * under a typed name, and imports a chosen dump. Buttons are taken from the pool when the dump
 * list arrives in OnEnable or when a dump is exported, and OnDisable returns all of them, so
 * reopening the tab rebuilds the list.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI
{
	public class ConsoleImportUserTab : MonoBehaviour 
	{

		[SerializeField] private InputField _savingDumpName;
		[SerializeField] private UserDumpButton _dumpButton;
		[SerializeField] private Transform _buttonsGrid;

		private MonoBehaviourPool<UserDumpButton> _buttonsPool;
		
		private readonly IUserDumpImporter _userDumpImporter = new UserDumpImporter();


		void Awake()
		{
			_buttonsPool = new MonoBehaviourPool<UserDumpButton>(_dumpButton, _buttonsGrid, initialSize: 4);
		}

		void OnEnable()
		{
			var userInfo = ServerSide.UserInfo.GetUserInfo();

			if (userInfo != null)
			{
				// Prefills the name field with a prefix such as "USER-42-" for user id 42, leaving
				// the rest of the name to the tester.
				_savingDumpName.text = string.Format("USER-{0}-", userInfo.UserId.CurrentValue);

				_userDumpImporter.GetAllDumps(userInfo.UserId.CurrentValue, OnReceiveAllDumps);
			}
		}

		private void OnReceiveAllDumps(List<string> allDumps)
		{
			foreach (var dump in allDumps)
			{
				_buttonsPool.Take().Initialize(dumpName: dump, callback: ImportDump);
			}
		}

		void OnDisable()
		{
			_buttonsPool.ReleaseAll();
		}

		[UsedImplicitly]
		public void ExportDump()
		{
			var userId = ServerSide.UserInfo.GetUserInfo().UserId.CurrentValue;
			var dumpName = _savingDumpName.text;

			// A name already shown gets no second button, but the export below still runs under
			// that name.
			var isAlreadyContainsButtonWithSameName = _buttonsPool.UsedItems.Any(dumpButton => dumpButton.DumpName == dumpName);

			if (isAlreadyContainsButtonWithSameName)
			{
				Debug.LogWarning(string.Format("Dump with name '{0}' was rewrited!", dumpName));
			}
			else
			{
				_buttonsPool.Take().Initialize(dumpName, ImportDump);
			}

			_userDumpImporter.Export(dumpName, userId);
		}

		private void ImportDump(UserDumpButton userDumpButton)
		{
			var userId = ServerSide.UserInfo.GetUserInfo().UserId.CurrentValue;
			var dumpName = userDumpButton.DumpName;
		
			_userDumpImporter.Import(dumpName, userId);

			// Local prefs are wiped and the loading scene is reloaded, so the game starts again
			// from the imported data.
			PlayerPrefs.DeleteAll();
			SceneManager.LoadScene("loading");
		}
	}
}
