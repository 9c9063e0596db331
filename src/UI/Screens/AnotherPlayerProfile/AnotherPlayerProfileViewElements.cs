/*
 * Defines the serializable widgets that turn profile values into UI: a percentage bar, a league
 * badge and per-weapon-kind usage panels. The converter classes plug into PageViewElement by
 * implementing Convert to forward the value to the wrapped widget. Text is written immediately,
 * while animator parameters go through AnimatorValueSetter.DoOnEnable. WeaponsStats needs
 * LoadIcons before SetStats. SetStats ranks weapon kinds by their value, showing the favourite
 * layout for the top kind and the common layout for the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Screens.LeagueScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.AnotherPlayerProfile
{
    [Serializable]
    public sealed class BottomElement
    {
        [SerializeField]
        AnimatorValueSetter _animatorSetter;
        [SerializeField]
        Text _text;

        public float Progress
        {
            set
            {
                // The value is clamped to 0..1 and the label floors it, so 0.756 shows 75% and 1.3
                // shows 100%.
                var progress = Mathf.Clamp01(value);
                _animatorSetter.DoOnEnable(animator =>
                {
                    animator.SetFloat("Value", progress);
                });

                _text.text = D.Fmt("{0}%", Mathf.FloorToInt(progress * 100));
            }
        }
    }

    [Serializable]
    public sealed class FloatToBottomElement : PageViewElement<float, BottomElement>
    {
        protected override void Convert(float value, BottomElement element)
        {
            element.Progress = value;
        }
    }

    [Serializable]
    public sealed class InfoToLeagueElement : PageViewElement<ServerData.Leagues, LeagueElement>
    {
        protected override void Convert(ServerData.Leagues value, LeagueElement element)
        {
            element.League = value;
        }
    }

    [Serializable]
    public sealed class LeagueElement
    {
        [SerializeField]
        Text _text;
        [SerializeField]
        AnimatorValueSetter _animatorSetter;

        public ServerData.Leagues League
        {
            set
            {
                _text.text = value.Title;

                _animatorSetter.DoOnEnable(animator =>
                {
                    // The league type's enum value is shifted down by one for the animator; for
                    // example, a type with value 1 selects animator state 0.
                    animator.SetInteger("LeagueType", (int)value.Type - 1);
                });
            }
        }
    }


    [Serializable]
    public sealed class WeaponsStats
    {
        [Serializable]
        sealed class WeaponStats
        {
            [SerializeField]
            ServerData.WeaponKinds _weaponKind;
            [SerializeField]
            AnimatorValueSetter _animatorValueSetter;
            [SerializeField]
            Section _favouriteWeaponSection;
            [SerializeField]
            Section _commonWeaponSection;

            Section _activeSection;

            public ServerData.WeaponKinds WeaponKind { get { return _weaponKind; } }

            public WeaponStats ShowFavouriteSection(bool show)
            {
                // Exactly one section is visible. The chosen section becomes the target of the
                // later SetIcon and SetProgress calls, so ShowFavouriteSection must come first in
                // the chain.
                _favouriteWeaponSection.SectionRoot.Value = show;

                _commonWeaponSection.SectionRoot.Value = !show;

                _activeSection = show ? _favouriteWeaponSection : _commonWeaponSection;

                _animatorValueSetter.DoOnEnable(animator =>
                {
                    animator.SetBool("isPopular", show);
                });

                return this;
            }

            public WeaponStats SetProgress(float progress)
            {
                _activeSection.Progress.Value = progress;

                return this;
            }

            public WeaponStats SetIcon(Sprite icon)
            {
                _activeSection.WeaponIcon.Value = icon;

                return this;
            }

            [Serializable]
            sealed class Section
            {
                public BoolToVisibility SectionRoot;
                public SpriteToImage WeaponIcon;
                public FloatToImageProgress Progress;
            }
        }

        [SerializeField]
        List<WeaponStats> _weaponStatsViews;
        [SerializeField]
        GamePlay.WeaponIcons _weaponIcons;

        Dictionary<ServerData.WeaponKinds, Sprite> _weaponIconsDictioary;

        public void LoadIcons()
        {
            _weaponIconsDictioary = _weaponIcons.Icons.ToDictionary(icon => icon.Type, icon => icon.Fill);
        }

        public void SetStats(Dictionary<ServerData.WeaponKinds, double> weaponsStats)
        {
            // Kinds are sorted by descending value, and OrderByDescending is stable, so ties keep
            // dictionary enumeration order. For example, {A: 0.2, B: 0.5, C: 0.3} gives B, C, A,
            // and only B gets the favourite section.
            var mostPopular = weaponsStats.Keys.OrderByDescending(value => weaponsStats[value]).ToList();
            // ToDictionary throws if two views share a weapon kind. The indexers below throw for a
            // kind in the stats that has no view or no icon. Views for kinds absent from the stats
            // are left unchanged.
            var weaponStatsViewsByKind = _weaponStatsViews.ToDictionary(view => view.WeaponKind);

            for (var i = 0; i < mostPopular.Count(); i++)
            {
                var weaponKind = mostPopular[i];

                weaponStatsViewsByKind[weaponKind]
                    .ShowFavouriteSection(i == 0)
                    .SetIcon(_weaponIconsDictioary[weaponKind])
                    .SetProgress((float)weaponsStats[weaponKind]);
            }
        }
    }
}
