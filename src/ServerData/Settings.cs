/*
 * Builds one read-only settings record from a parsed JSON dictionary and exposes its links to
 * other content as lookups into the shared Storage. The constructor copies every scalar once: four
 * durations are read as whole seconds and wrapped in TimeSpan, and the rest go through a single
 * GetValues reader with 0 or false as the default. Fields that hold ids of other entities stay
 * private and are resolved only when their property is read. So the Storage tables they point into
 * must be filled before those properties are used, not before construction.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
    public class Settings : ContentEntity
    {
        /// <summary>
        /// The id-resolving properties below use this to reach the other content tables. It is read
        /// on every property access, so replacing it changes what those properties return.
        /// </summary>
        public Storage Storage;

        public readonly int Id;
        public readonly TimeSpan ServerMaxRequestTrustTime;
        public readonly TimeSpan DayStartOffset;
        public readonly int ServerTimezone;
        public readonly TimeSpan TimezoneChangeCD;
        public readonly float MaxTargetTutorialAngle;
        public readonly TimeSpan FireDelayForTutorial;
        public readonly float MinAvgWaitTime;
        public readonly float MaxAvgWaitTime;
        private readonly int _CampaignStore;  // Id из Store
        public readonly float MusicVolume;
        public readonly float PingDelay;
        public readonly float ReconnectTimeout;
        private readonly int _HologramBlakeDefaultArmor; // Id из Item
        private readonly int _HologramBlakeDefaultWeapon;  // Id из Item
        private readonly int _FirstMission; // Id из Mission
        private readonly int _GlobeInitialPointTriggerMission;  // Id из Mission
        private readonly int _SkipTutorialBonus;  // Id из Bonuses
        private readonly int _LearnTechnologiesBonus;  // Id из Bonuses
        public readonly float GrenadeMaxDamageMultiplier;
        private readonly int _FpsCountDialog;     // Id из Dialogs
        public readonly float FpsCountTime;
        public readonly int CooldownRateUsInSec;
        public readonly bool ShowAddtionalSettings;
        private readonly int _OpenRateUsTask; // Id из UserTask
        private readonly int _FbEventTutorialCompleteMission;  // Id из Mission
        public readonly float MaxWaitBaseDefenceFinishFight;
        public readonly float CitadelStatisticCooldown;
        public readonly int MaxWarningCount;

        public Settings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            // One reader over data serves all the Get calls. The third argument of each call is
            // the default handed to the reader.
            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            // Each of the four durations is stored as a count of seconds and converted here, so
            // 3600 becomes a one-hour TimeSpan. These lines bypass the reader and take the value
            // straight from data through JsonGetIntAlways.
            ServerMaxRequestTrustTime = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("serverMaxRequestTrustTime", data));
            DayStartOffset = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("dayStartOffset", data));
            get.Get(out ServerTimezone, "serverTimezone", 0);
            TimezoneChangeCD = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("timezoneChangeCD", data));
            get.Get(out MaxTargetTutorialAngle, "maxTargetTutorialAngle", 0);
            FireDelayForTutorial = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("fireDelayForTutorial", data));
            get.Get(out MinAvgWaitTime, "minAvgWaitTime", 0);
            get.Get(out MaxAvgWaitTime, "maxAvgWaitTime", 0);
            // Only the raw id is kept here; CampaignStore turns it into a Store when read.
            get.Get(out _CampaignStore, "campaignStore", 0);
            get.Get(out MusicVolume, "musicVolume", 0);
            get.Get(out PingDelay, "pingDelay", 0);
            get.Get(out ReconnectTimeout, "reconnectTimeout", 0);
            get.Get(out _HologramBlakeDefaultArmor, "hologramBlakeDefaultArmor", 0);
            get.Get(out _HologramBlakeDefaultWeapon, "hologramBlakeDefaultWeapon", 0);
            get.Get(out _FirstMission, "firstMission", 0);
            get.Get(out _GlobeInitialPointTriggerMission, "globeInitialPointTriggerMission", 0);
            get.Get(out _SkipTutorialBonus, "skipTutorialBonus", 0);
            get.Get(out _LearnTechnologiesBonus, "learnTechnologiesBonus", 0);
            get.Get(out GrenadeMaxDamageMultiplier, "grenadeMaxDamageMultiplier", 0);
            get.Get(out _FpsCountDialog, "fpsCountDialog", 0);
            get.Get(out FpsCountTime, "fpsCountTime", 0);
            // Unlike the durations above, this value stays a plain int and is not converted to
            // TimeSpan.
            get.Get(out CooldownRateUsInSec, "cooldownRateUsInSec", 0);
            // The key string must match the data exactly as spelled here, including its spelling
            // of "Addtional".
            get.Get(out ShowAddtionalSettings, "showAddtionalSettings", false);
            get.Get(out _OpenRateUsTask, "openRateUsTask", 0);
            get.Get(out _FbEventTutorialCompleteMission, "fbEventTutorialCompleteMission", 0);
            get.Get(out MaxWaitBaseDefenceFinishFight, "maxWaitBaseDefenceFinishFight", 0);
            get.Get(out CitadelStatisticCooldown, "citadelStatisticCooldown", 0);
            get.Get(out MaxWarningCount, "maxWarningCount", 0);
        }

        /// <summary>
        /// Each property below calls GetFrom with its storage table, the private id and a label
        /// naming the setting. The lookup runs again on every read and is not cached in this
        /// object.
        /// </summary>
        public Store CampaignStore => GetFrom(Storage.Stores, _CampaignStore, "CampaignStore");
        public Item HologramBlakeDefaultArmor => GetFrom(Storage.Items, _HologramBlakeDefaultArmor, "HologramBlakeDefaultArmor");
        public Item HologramBlakeDefaultWeapon => GetFrom(Storage.Items, _HologramBlakeDefaultWeapon, "HologramBlakeDefaultWeapon");
        /// <summary>
        /// Three settings resolve against the Missions table. Each keeps its own id, so they may
        /// point at the same mission or at different ones.
        /// </summary>
        public Mission FirstMission => GetFrom(Storage.Missions, _FirstMission, "FirstMission");
        public Mission GlobeInitialPointTriggerMission => GetFrom(Storage.Missions, _GlobeInitialPointTriggerMission, "GlobeInitialPointTriggerMission");
        public Bonuses SkipTutorialBonus => GetFrom(Storage.Bonuses, _SkipTutorialBonus, "SkipTutorialBonus");
        public Bonuses LearnTechnologiesBonus => GetFrom(Storage.Bonuses, _LearnTechnologiesBonus, "LearnTechnologiesBonus");
        public Dialogs FpsCountDialog => GetFrom(Storage.Dialogs, _FpsCountDialog, "FpsCountDialog");
        public UserTask OpenRateUsTask => GetFrom(Storage.UserTasks, _OpenRateUsTask, "OpenRateUsTask");
        public Mission FbEventTutorialCompleteMission => GetFrom(Storage.Missions, _FbEventTutorialCompleteMission, "FbEventTutorialCompleteMission");
    }
}
