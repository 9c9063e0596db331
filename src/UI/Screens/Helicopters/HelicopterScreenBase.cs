/*
 * Base for helicopter screens. On enable, it points the shared character-view camera at its raw
 * image. ShowHelicopter sets the title and publishes the selected helicopter on the main stream
 * for the model loaders. It fills the four stat rows one frame later.
 */
using System.Collections;
using JetBrains.Annotations;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Helicopters
{
    public abstract class HelicopterScreenBase : MonoBehaviour
    {
        public const string EVENT_HELICOPTER_SELECTED = "HelicopterScreenBase.OnSelected";
        
        [SerializeField] private Text _titleLabel;
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private HelicopterStatRow _rangeStatRow;
        [SerializeField] private HelicopterStatRow _capacityStatRow;
        [SerializeField] private HelicopterStatRow _attackStatRow;
        [SerializeField] private HelicopterStatRow _speedStatRow;
        
        [SerializeField] protected float _showingFxTime = 1.2f;

        protected virtual void OnEnable()
        {
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _rawImage, ScreenType.Helicopters);
        }

        public void ShowHelicopter(Helicopter drawableHelicopter, Helicopter leftCompared, Helicopter rightCompared)
        {
            // The null-conditional keeps a null helicopter from throwing here.
            _titleLabel.text = drawableHelicopter?.Title;
            
            // wait for animator initialization
            StartCoroutine(ShowStats(leftCompared, rightCompared));

            CommandsStreams.Main.OnNext(EVENT_HELICOPTER_SELECTED, drawableHelicopter);
        }

        private IEnumerator ShowStats(Helicopter leftCompared, Helicopter rightCompared)
        {
            // HelicopterModelLoader is waiting for animator initialization
            yield return null;
            // Each row's maximum is the right-hand helicopter's value, so that side's bar is full
            // and the left side's bar shows a fraction. For example, ranges of 150 and 200 give
            // bars of 0.75 and 1. A null left helicopter counts as 0, while rightCompared must not
            // be null.
            _rangeStatRow.MaxValue = rightCompared.GetModifiedDistance();
            _rangeStatRow.UpdateView(leftCompared?.GetModifiedDistance() ?? 0, rightCompared.GetModifiedDistance());
            _capacityStatRow.MaxValue = rightCompared.GetModifiedCapacity();
            _capacityStatRow.UpdateView(leftCompared?.GetModifiedCapacity() ?? 0, rightCompared.GetModifiedCapacity());
            _attackStatRow.MaxValue = rightCompared.Attack;
            _attackStatRow.UpdateView(leftCompared?.Attack ?? 0, rightCompared.Attack);
            _speedStatRow.MaxValue = rightCompared.Speed;
            _speedStatRow.UpdateView(leftCompared?.Speed ?? 0, rightCompared.Speed);
        }
    }
}
