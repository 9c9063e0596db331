/*
 * Fills one player row of the league ranking from its row data. The zero-based Place picks one of
 * four views (first, second, third, everyone else), and only that view is activated and told
 * whether it is the player's own row. Avatar, rating, name and flag are then written only to
 * widgets active in the hierarchy, so ShowRowWithType must run first. Rows from fourth place on
 * also get their one-based number drawn with digit images.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.LeagueScreen
{
    public class LeagueUserRow : MonoBehaviour
    {
        public enum Place
        {
            First,
            Second,
            Third,
            Other
        }

        [Serializable]
        public class PlaceSetting
        {
            public Place Place;
            public GameObject View;
        }

        [SerializeField]
        private List<PlaceSetting> _placeSettings;
        [SerializeField]
        private LeagueIcons _leagueDigitSettings;

        [SerializeField]
        private List<Image> _avatars;
        [SerializeField]
        private List<Text> _ratingTexts;
        [SerializeField]
        private List<Image> _placeDigits;
        [SerializeField]
        private List<Text> _names;
        [SerializeField]
        private List<Image> _flags;

        [SerializeField] private ShowAnotherPlayerProfileButton _button;

        private Storage _storage;

        public void Init(LeagueRowDataAdapter.LeagueRowData data)
        {
            _storage = _storage ?? (_storage = Storage.GetStorage());

            // The profile button is bound to this row's uid.
            _button.Initialize(data.Uid);

            // Place 0, 1 and 2 map to First, Second and Third; any other value, negatives
            // included, is Other.
            var place = Place.Other;
            switch (data.Place)
            {
                case 0:
                    place = Place.First;
                    break;
                case 1:
                    place = Place.Second;
                    break;
                case 2:
                    place = Place.Third;
                    break;
            }

            ShowRowWithType(place, data);

            // An unknown avatar id yields null and leaves the avatar images as they were.
            var avatar = _storage.Avatars.GetValueAlways(data.Avatar, null);
            if (avatar != null)
            {
                _avatars.ForEach(item =>
                    {
                        if (item.gameObject.activeInHierarchy)
                        {
                            item.sprite = avatar.LoadSprite();
                        }
                    });
            }

            _ratingTexts.ForEach(item =>
                {
                    if (item.gameObject.activeInHierarchy)
                    {
                        item.text = data.Rating.ToString();
                    }
                });

            _names.ForEach(item =>
                {
                    if (item.gameObject.activeInHierarchy)
                    {
                        item.text = data.Name;
                    }
                });

            _flags.ForEach((item) =>
                {
                    if (item.gameObject.activeInHierarchy)
                    {
                        item.sprite = FlagUtils.GetFlagSprite(data.Country, Network.Groups.Blue);
                    }
                });

            // The top three views do not use digit images; for example, Place 9 is drawn as 10.
            if (place == Place.Other)
            {
                _leagueDigitSettings.SetPlaceDigits(data.Place + 1, _placeDigits);
            }
        }

        /// <summary>
        /// Activates only the view matching place and hides the rest; Update(0) applies the isMe
        /// flag on the shown view at once.
        /// </summary>
        private void ShowRowWithType(Place place, LeagueRowDataAdapter.LeagueRowData data)
        {
            _placeSettings.ForEach(setting =>
                {
                    setting.View.SetActive(setting.Place == place);
                    if (setting.Place == place)
                    {
                        var animator = setting.View.GetComponent<Animator>();
                        animator.SetBool("isMe", data.SelfRow);
                        animator.Update(0);
                    }
                });
        }
    }
}
