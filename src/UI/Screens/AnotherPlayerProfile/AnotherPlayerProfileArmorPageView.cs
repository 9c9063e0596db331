/*
 * Armor page of another player's profile. It exposes the RawImage the model is rendered into, plus
 * serializable blocks holding the name text and grade icon for the best armor, weapon and
 * companion. It toggles the ally panel through its animator and is dispatched to visitors through
 * AcceptVisitor.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.AnotherPlayerProfile
{
    public class AnotherPlayerProfileArmorPageView : PageView<IArmorPagePresenter>, IArmorPageView
    {
        [SerializeField]
        private RawImage _backgroundRenderer;

        [SerializeField]
        private EquipmentBlock _bestEquipment;

        [SerializeField]
        private CompanionBlock _companion;

        [SerializeField]
        private Animator _animator;

        public RawImage BackgroundRenderer
        {
            get { return _backgroundRenderer; }
        }

        public EquipmentBlock BestEquipment
        {
            get { return _bestEquipment; }
        }

        public CompanionBlock Companion
        {
            get { return _companion; }
        }

        public override void AcceptVisitor(IPageVisitor visitor)
        {
            // Double dispatch: the visitor's overload for this view type is the one that runs.
            visitor.Visit(this);
        }

        public void ShowAllyInfo(bool show)
        {
            // Drives the ShowAllie bool; the animator controller decides how the ally info
            // appears.
            _animator.SetBool("ShowAllie", show);
        }
    }

    [Serializable]
    public class EquipmentBlock
    {
        [SerializeField]
        private BlockItem _bestArmor;

        [SerializeField]
        private BlockItem _bestWeapon;

        public BlockItem BestArmor
        {
            get { return _bestArmor; }
        }

        public BlockItem BestWeapon
        {
            get { return _bestWeapon; }
        }
    }

    [Serializable]
    public class CompanionBlock
    {
        [SerializeField]
        private BlockItem _bestCompanion;

        public BlockItem BestCompanion
        {
            get { return _bestCompanion; }
        }
    }

    [Serializable]
    public class BlockItem
    {
        [SerializeField]
        [UsedImplicitly]
        private StringToText _name;

        [SerializeField]
        [UsedImplicitly]
        private SpriteToImage _garadeIcon;

        public StringToText Name
        {
            get { return _name; }
        }

        public SpriteToImage GaradeIcon
        {
            get { return _garadeIcon; }
        }
    }
}
