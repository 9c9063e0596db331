/*
 * Collects the ConsumableButton children, hides them all, and shows each one the first time a
 * consumable change for its type arrives, passing that change on. It also turns debug slot numbers
 * into clicks and forwards connect events to every button.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using Yarx;

public class ConsumablePanel : MonoBehaviour
{
    public const string EVENT_UPDATE_GRID_LAYOUT = "ConsumablePanel.eventUpdateGridLayout";
    public const string EVENT_USE_SLOT = "ConsumablePanel.eventUseSlot";

    private List<ConsumableButton> _buttons = new List<ConsumableButton>();
    private bool _hideEmptyButtons;
    private CompositeDisposable _subscription;

    //Unity
    private void Awake()
    {
        // GetComponentsInChildren skips inactive objects by default, so only buttons active at
        // this moment are collected, in hierarchy order.
        _buttons = GetComponentsInChildren<ConsumableButton>().ToList();

        _buttons.ForEach(button => button.gameObject.SetActive(false));

        _subscription = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged),
            CommandsStreams.Debug.Subscribe<int>(EVENT_USE_SLOT, UseSlot),
            CommandsStreams.Main.Subscribe<GameMode>("Connector.connect", OnConnect),
        };
    }

    void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    private void OnConsumableChanged(ConsumableData data)
    {
        foreach (var button in _buttons)
        {
            if (button.Type != data.Type) continue;
            // A button that is already visible is skipped, since only the first change needs to
            // enable it.
            if (!button.gameObject.activeSelf)
            {
                Enable(button, data);
            }
        }
    }

    private void Enable(ConsumableButton button, ConsumableData data)
    {
        button.gameObject.SetActive(true);
        // The same change is passed on at once so the newly shown button gets its count and
        // cooldown.
        button.OnConsumableChanged(data);
    }

    private void UseSlot(int slot)
    {
        // Out-of-range slots are clamped to the list, e.g. slot 7 with four buttons becomes 3. The
        // first visible button at or after that index is clicked, so hidden slots are skipped
        // forward.
        slot = Mathf.Clamp(slot, 0, _buttons.Count - 1);
        for (int i = 0; i < _buttons.Count; i++)
        {
            var touchableButton = _buttons[i];
            if (touchableButton.gameObject.activeSelf && i >= slot)
            {
                touchableButton.Click();
                break;
            }
        }

    }

    public void OnConnect(GameMode mode)
    {
        _buttons.ForEach(button => button.OnConnect(mode));
    }
}
