/*
 * Shows the user's rating in a label, mirrored into an optional outline label, and keeps the
 * object hidden until the user's level reaches the PvP unlock level from server settings. Start
 * requests the user info through the main command stream. The callback subscribes to the rating
 * and level streams, and OnDestroy disposes both subscriptions.
 */
using Assets.Scripts.Common;
using ServerSide;
using System;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

public class RatingBar : MonoBehaviour
{
    [SerializeField]
    Text _countText;
    [SerializeField]
    Text _outline;

    CompositeDisposable _subscriptions;

    void Start()
    {
        CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", new Action<UserInfo>(OnGetUserInfo));
    }

    void OnGetUserInfo(UserInfo userInfo)
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(userInfo.Rating.Subscribe(OnRatingUpdate));
        _subscriptions.Add(userInfo.Level.Subscribe(OnLevelUpdate));
    }

    private void OnLevelUpdate(int level)
    {
        int LEVEL_TO_SHOW_RATING = ServerData.Storage.GetStorage().PvpSettings.PvpUnlockLevel;
        gameObject.SetActive(level >= LEVEL_TO_SHOW_RATING);
    }

    private void OnRatingUpdate(int value)
    {
        _countText.text = value.ToString();
        if (_outline != null) 
        {
            _outline.text = value.ToString();
        }
    }

    protected void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }
}
