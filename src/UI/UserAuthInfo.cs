/*
 * Shows the app version and, once it is known, the user ID. Each frame it pushes the auth server's
 * current Uid into an observable. Every value toggles the ID label's visibility, but only
 * non-empty values rewrite its text. The subscription lives from OnEnable to OnDisable.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;
using Yarx.Subjects;

namespace UI
{
    public class UserAuthInfo : MonoBehaviour
    {
        [SerializeField]
        private Text _applicationVersion;

        [SerializeField]
        private Text _userId;

        private AuthServer _authServer;
        private IDisposable _userIdSubscription;

        private readonly UnityBehavior<string> _observableUserId = new UnityBehavior<string>(string.Empty);

        private void OnEnable()
        {
            _applicationVersion.text = "V.: " + Application.version;
            _authServer = AuthServer.Get();

            // Do runs before Where, so an empty ID hides the label even though its text keeps the
            // last non-empty value.
            _userIdSubscription = _observableUserId
                .Do(id => _userId.gameObject.SetActive(!string.IsNullOrEmpty(id)))
                .Where(id => !string.IsNullOrEmpty(id))
                .Subscribe(id => _userId.text = "ID: " + id);

            UpdateUserId();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _userIdSubscription);
        }

        private void Update()
        {
            UpdateUserId();
        }

        private void UpdateUserId()
        {
            // AuthServer.Get is retried each frame until it returns an instance.
            if (_authServer == null)
                _authServer = AuthServer.Get();

            if (_authServer != null)
                _observableUserId.OnNext(_authServer.Uid);
        }
    }
}
