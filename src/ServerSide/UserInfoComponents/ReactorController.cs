/*
 * Extends the generic building controller with reactor-specific state: a ReactorInfo that tracks
 * accumulated resources. It routes reactor data from server updates into ReactorInfo, keeps
 * accumulated output across forced upgrades, and answers the collect event on the main command
 * stream by sending a collect command to the server.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;
using ServerData;
using ServerSide.Commands;
using UnityEngine.Assertions.Must;
using Yarx.Subjects;
using UnityEngine;

namespace ServerSide.UserInfoComponents
{
    public class ReactorController : BuildingController<Building.Reactor>
    {
        public const string EVENT_REACTOR_RESOURCES_COLLECTED = "ReactorController.eventResourcesWasCollected";
        public ReactorInfo Reactor { get; private set; }

        public ReactorController(Storage storage, string key, Building.BuildingTypeE metaType)
            : base(storage, key, metaType)
        {
            Reactor = new ReactorInfo();
            // The subscription is kept in _subscriptions alongside the base class's own.
            _subscriptions.Add(
                CommandsStreams.Main.Subscribe(ReactorEvents.EVENT_COLLECT_RESOURCES, CollectReactorResources));
        }

        public override void Dispose()
        {
            base.Dispose();
            Reactor.Dispose();
        }

        public override void Update(Dictionary<string, object> data)
        {
            base.Update(data);

            if (data.ContainsKey(_buildingKey))
            {
                // The reactor's dynamic block sits under the same key the base class uses for this
                // building.
                var reactorData = data[_buildingKey] as AmfData.CMixArray;
                Reactor.UpdateDynamicData(reactorData);
            }
        }

        public override void ForceUpdate(int newBuildingId)
        {
            // Runs before the base update so the reactor can carry over output counted with its
            // old settings.
            Reactor.ForceUpgrade(newBuildingId);
            base.ForceUpdate(newBuildingId);
        }

        public void ForceCollectReactorResources()
        {
            Reactor.ForceCollectResources();
            CommandsStreams.Main.OnNext(ReactorEvents.EVENT_RESOURCES_COLLECTED);
        }

        public void CollectReactorResources()
        {
            var reward = new ServerData.Money.MoneyStruct(Storage.GetStorage(), 1, Reactor.GetCollectedCount());

            // Nothing is sent when nothing has accumulated.
            if (reward.Money == 0)
                return;

            // The popup shows the amount computed before the request, not any value the server
            // returns.
            var popupContext = Utils.WrapToContext(new object[] {reward});
            var command = new ReactorCollectCommand()
            {
                OnSuccess = data =>
                {
                    UIManager.OpenScreen(ScreenType.GetResourcePopup, popupContext, false);
                },
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            // Raised right after the command is queued, without waiting for OnSuccess.
            CommandsStreams.Main.OnNext(EVENT_REACTOR_RESOURCES_COLLECTED);
        }
    }
}
