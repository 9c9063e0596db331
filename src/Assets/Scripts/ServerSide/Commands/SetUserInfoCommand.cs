/*
 * Builds an "updateData" command that sends part of the user's state to the server. Every
 * constructor chains to the parameterless one, which stamps TerrorsCooldown from the current
 * user's terror reset time. Each constructor then fills only one of the dictionaries: skills,
 * tasks, money or missions. SetItemsCommand fills items on a fresh instance, and
 * CompleteTechnologies adds a technology block to an existing one. Dictionaries that nothing fills
 * stay null.
 */
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;

namespace Assets.Scripts.ServerSide.Commands
{
    public class SetUserInfoCommand : GameCommandBase
    {
            public const string EVENT = "updateData";

            public SetUserInfoCommand() : 
            base("updateData")
            {
                // Reads the shared user info, so a user with TerrorInfo must be loaded before any
                // constructor runs; the reset time is turned into a UTC Unix timestamp and
                // narrowed to int.
                TerrorsCooldown = (int)Common.Utils.GetUnixTimeStampUtc(global::ServerSide.UserInfo.GetUserInfo().TerrorInfo.ResetTime.CurrentValue);            }

            public SetUserInfoCommand(IEnumerable<SkillInfo> skills) : this()
            {
                // Keyed by skill code; Add throws if two skills in the sequence share a code.
                Skills = new Dictionary<string, object>();
                foreach (SkillInfo skill in skills)
                {
                    Skills.Add(skill.Code, skill.Value);
                }
            }

            public SetUserInfoCommand(IEnumerable<UserTask> tasks) : this()
            {
                Tasks = new Dictionary<string, object>();
                // The task map starts with every task the user already has, keyed by its id as a
                // string, with its stored open time and status.
                foreach (TaskInfo taskInfo in global::ServerSide.UserInfo.GetUserInfo().Tasks.TaskInfos)
                {
                    var task = new Dictionary<string, object>();
                    task["openTime"] = taskInfo.OpenTime.CurrentValue;
                    task["status"] = (int)taskInfo.Status.CurrentValue;
                    Tasks[taskInfo.Id.ToString()] = task;
                }
                // The passed tasks then overwrite or add entries with status Completed and the
                // current time as open time. A task present in both sets therefore ends up
                // completed: stored task 7, whatever its status, becomes {"openTime": now,
                // "status": Completed}.
                foreach (var userTask in tasks)
                {
                    var task = new Dictionary<string, object>();
                    task["openTime"] = Common.Utils.GetUnixTimeStampUtc(TimeManager.Get().Now);
                    task["status"] = (int)Status.Completed;
                    Tasks[userTask.Id.ToString()] = task;
                }
            }
        
            public SetUserInfoCommand(Dictionary<int, float> moneyDict) : this()
            {
                Money = moneyDict;
            }

            public SetUserInfoCommand(Dictionary<int, int> missions) : this()
            {
                Missions = missions;
            }

            public override string CommandEvent => EVENT;

            [AmfProperty("skills")]
            public Dictionary<string, object> Skills { get; private set; }

            [AmfProperty("tasks")]
            public Dictionary<string, object> Tasks { get; private set; }

            [AmfProperty("money")]
            public Dictionary<int, float> Money { get; private set; }

            [AmfProperty("missions")]
            public Dictionary<int, int> Missions { get; private set; }

            [AmfProperty("technology")]
            public Dictionary<int, Dictionary<string, object>> Technologies { get; private set; }

            [AmfProperty("terrorsCooldown")]
            public int TerrorsCooldown { get; private set; }

            [AmfProperty("items")]
            public Dictionary<string, object> Items { get; private set; }

            /// <summary>
            /// Builds an items-only update in which each item id becomes a string key mapped to a
            /// count object; for example {5: 3} becomes {"5": {"count": 3}}.
            /// </summary>
            public static SetUserInfoCommand SetItemsCommand(Dictionary<int, int> items)
            {
                var command = new SetUserInfoCommand();
                command.Items = new Dictionary<string, object>();
                foreach (var item in items)
                {
                    var i = new Dictionary<string, object>();
                    i.Add("count", item.Value);
                    command.Items.Add(item.Key.ToString(), i);
                }
                return command;
            }

            /// <summary>
            /// Replaces any earlier technology map and marks each given technology as completed
            /// with its bonus given, keyed by technology id; a repeated id makes Add throw.
            /// </summary>
            public void CompleteTechnologies(IEnumerable<global::ServerData.Technology> technologies)
            {
                Technologies = new Dictionary<int, Dictionary<string, object>>();
                foreach (var tech in technologies)
                {
                    var directParams = new Dictionary<string, object>();
                    directParams["openTime"] = 1500975781;
                    directParams["studyTime"] = 1500975781;
                    directParams["bonusGiven"] = true;
                    directParams["status"] = (int)TechnologyStatus.Completed;
                    Technologies.Add(tech.Id, directParams);
                }
            }

            /// <summary>
            /// Sets the cooldown to an absolute Unix timestamp offset from now; for example, now
            /// 1000 plus newCooldown 60 gives 1060.
            /// </summary>
            public void ResetTerrorsCooldown(int newCooldown)
            {
                TerrorsCooldown = Common.Utils.GetUnixTimeStamp(TimeManager.Get().Now) + newCooldown;
            }
        }
}
