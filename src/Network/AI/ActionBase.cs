/*
 * Base class for one bot AI action. It holds designer-tuned settings, answers whether the action
 * may run now and how strongly it should be picked, and gives lifecycle hooks that subclasses
 * override. A planner reads GetWeight and IsAvailable to choose an action, then calls
 * UpdateBlackboard, BeginInvoke, Invoke and LastInvoke in turn, with Break, OnStopMove and
 * OnAnimatorEvent for outside events. Serialize and Deserialize use reflection to turn every
 * public field into a name, type and value dictionary and back, with compact positional lists for
 * curves, conditions, variables and weight modifiers. Clone copies the public fields into a fresh
 * instance of the same runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Common;

namespace Network.AI {
    [Serializable]
    public class ActionBase {

        /// <summary>
        /// Keys of the dictionaries that Serialize builds and Deserialize reads, so both sides must
        /// use the same strings.
        /// </summary>
        public const string NAME_KEY = "name";
        public const string TYPE_KEY = "type";
        public const string FIELDS_KEY = "fields";
        public const string VALUE_KEY = "value";
        /// <summary>
        /// When not empty, the action is kept out of normal weighted selection and fires only when
        /// an animator event with this name arrives.
        /// </summary>
        [HideInInspector]
        public string AnimatorEventName = string.Empty;
        /// <summary>
        /// Every condition must hold on the bot's blackboard for the action to be available, and
        /// null means there are no conditions.
        /// </summary>
        [HideInInspector]
        public BlackboardCondition[] Conditions;
        /// <summary>
        /// Blackboard entry that BlackboardModifier changes when the action starts; None leaves the
        /// blackboard alone.
        /// </summary>
        [HideInInspector]
        public Blackboard.Parameters BlackboardParameter;
        [HideInInspector]
        public int BlackboardModifier;
        /// <summary>
        /// Base selection weight before modifiers; a total of zero or less keeps the action from
        /// being picked.
        /// </summary>
        [HideInInspector]
        public float Weight;
        /// <summary>
        /// When any available action is major, the minor ones are dropped from that round's choice.
        /// </summary>
        [HideInInspector]
        public bool Major;
        [HideInInspector]
        public WeightModifier[] Modifiers;
        /// <summary>
        /// Seconds before the action can be picked again after its run; InitialCooldown is the wait
        /// before its first use and after a reset.
        /// </summary>
        [HideInInspector]
        public float Cooldown;
        [HideInInspector]
        public float InitialCooldown;
        /// <summary>
        /// Such actions are skipped in normal selection and run once, immediately, when the bot
        /// dies.
        /// </summary>
        [HideInInspector]
        public bool DoOnDeath;
        /// <summary>
        /// While such an action is still running, interrupt actions are not checked.
        /// </summary>
        [HideInInspector]
        public bool NotInterrupted;
        /// <summary>
        /// Designer notes shown in the actions log.
        /// </summary>
        [HideInInspector]
        public string Comments = string.Empty;


        /// <summary>
        /// Adds each modifier's contribution to the base weight. For example, Weight 2 with
        /// modifiers returning 1.5 and -0.5 gives 3, and with no modifiers the base weight is
        /// returned as is.
        /// </summary>
        public float GetWeight(Bot bot) {
            var weight = Weight;
            if (Modifiers != null) {
                foreach (var modifier in Modifiers) {
                    weight += modifier.Modify(bot, this);
                }
            }
            return weight;
        }       

        /// <summary>
        /// The action is available for normal selection only when the current point permits it and
        /// all conditions hold. It must also be neither an animator-event action nor a death
        /// action, since those are fired by other paths.
        /// </summary>
        public virtual bool IsAvailable(Bot bot) {
            return IsAllowed(bot) && CheckConditions(bot) && string.IsNullOrEmpty(AnimatorEventName) && !DoOnDeath;
        }

        /// <summary>
        /// With no point, or a point with an empty allowed list, every action is allowed. Otherwise
        /// an entry must match the unqualified class name of this runtime type, so renaming a
        /// subclass changes which points permit it.
        /// </summary>
        public bool IsAllowed(Bot bot) {
            var point = bot.CurrentSlot.Point;
            if (point == null)
                return true;

            var actions = point.AllowedActions;
            return actions.Count == 0 || actions.Any(action => action.ActionName == GetType().Name);
        }

        public bool CheckConditions(Bot bot) {
            // An empty array passes, since All is true when there are no items.
            return Conditions == null || Conditions.ToList().All(bot.CheckBlackboardVariable);
        } 

        /// <summary>
        /// The base returns false and leaves value untouched; subclasses can override it to change
        /// a modifier's input and report that they did.
        /// </summary>
        public virtual bool RecalculateModifier(Bot bot, WeightModifier.Kind kind, ref float value) {
            return false;
        }

        /// <summary>
        /// The planner calls this just before BeginInvoke, so the blackboard already holds the
        /// change when the action begins.
        /// </summary>
        public void UpdateBlackboard(Bot bot) {
            if (BlackboardParameter != Blackboard.Parameters.None) {
                bot.Blackboard.ChangeValue(BlackboardParameter, BlackboardModifier);
            }
        }

        /// <summary>
        /// Returns the run time in seconds. Zero or less means the action finishes at once and the
        /// planner calls LastInvoke in the same step; a positive value makes the planner call
        /// Invoke every fixed step until the time runs out.
        /// </summary>
        public virtual float BeginInvoke(Bot bot) {
            return 0;
        }
        public virtual void Invoke(Bot bot) { 
        }

        /// <summary>
        /// Called once when a run ends, whether its time ran out, StopCurrentAction ended it, or a
        /// reset did.
        /// </summary>
        public virtual void LastInvoke(Bot bot) {
        }

        /// <summary>
        /// Called when the running action is cut short, such as on death; the base does nothing.
        /// </summary>
        public virtual void Break(Bot bot, BreakReason reason) {
        }

        public virtual void OnStopMove(Bot bot) {
        }

        public virtual void OnAnimatorEvent(Bot bot, string name) {
        }

        /// <summary>
        /// Builds one dictionary per public field with its name, its type's full name from
        /// ToString, and its value when not null. Null fields get no value entry, so Deserialize
        /// leaves them at their default. The result pairs the runtime type with that list.
        /// </summary>
        public object Serialize() {
            var fieldsList = GetType().GetFields().ToList()
                .ConvertAll(field => {
                    var data = new Dictionary<string, object>();
                    data.Add(NAME_KEY, field.Name);
                    data.Add(TYPE_KEY, field.FieldType.ToString());
                    var value = field.GetValue(this);
                    if (value != null) {
                        // Types with a dedicated writer are matched exactly; all other values,
                        // enums included, are stored as they are.
                        if (field.FieldType == typeof(AnimationCurve))
                            Write(data, value as AnimationCurve);
                        else
                            if (field.FieldType == typeof(BlackboardCondition[]))
                                Write(data, value as BlackboardCondition[]);
                            else
                                if (field.FieldType == typeof(VariableSerial[]))
                                    Write(data, value as VariableSerial[]);
                                else
                                    if (field.FieldType == typeof(BlackboardCondition))
                                        Write(data, value as BlackboardCondition);
                                    else
                                        if (field.FieldType == typeof(WeightModifier[]))
                                            Write(data, value as WeightModifier[]);
                                        else
                                            Write(data, value);
                    }
                    return data;
                }
            );
            return new Dictionary<string, object> {
                { TYPE_KEY, GetType() },
                { FIELDS_KEY, fieldsList }
            };
        }

        private void Write(Dictionary<string, object> data, object value) {
            data.Add(VALUE_KEY, value);
        }
        /// <summary>
        /// Each keyframe becomes a list of time, value, in-tangent and out-tangent, the order
        /// ReadAnimationCurve expects.
        /// </summary>
        private void Write(Dictionary<string, object> data, AnimationCurve value) {
            List<object> keys = new List<object>();
            foreach (var keyFrame in value.keys) {
                var frame = new List<object>();
                frame.Add(keyFrame.time);
                frame.Add(keyFrame.value);
                frame.Add(keyFrame.inTangent);
                frame.Add(keyFrame.outTangent);
                keys.Add(frame);
            }
            data.Add(VALUE_KEY, keys);
        }
        /// <summary>
        /// Each condition becomes [parameter as int, comparison as int, threshold], and
        /// ReadCondition reads the same positions.
        /// </summary>
        private void Write(Dictionary<string, object> data, BlackboardCondition[] value) {
            var conditions = new List<object>();
            foreach (var condition in value) {
                var serial = new List<object>();
                serial.Add((int)condition.Parameter);
                serial.Add((int)condition.Condition);
                serial.Add(condition.Threshold);
                conditions.Add(serial);
            }
            data.Add(VALUE_KEY, conditions);
        }

        /// <summary>
        /// Each variable becomes [parameter as int, value], the order ReadVariable reads.
        /// </summary>
        private void Write(Dictionary<string, object> data, VariableSerial[] value) {
            var variables = new List<object>();
            foreach (var variable in value) {
                var serial = new List<object>();
                serial.Add((int)variable.Parameter);
                serial.Add(variable.Value);
                variables.Add(serial);
            }
            data.Add(VALUE_KEY, variables);
        }

        private void Write(Dictionary<string, object> data, BlackboardCondition condition) {
            List<object> serial = new List<object>();
            serial.Add((int)condition.Parameter);
            serial.Add((int)condition.Condition);
            serial.Add(condition.Threshold);
            
            data.Add(VALUE_KEY, serial);
        }

        /// <summary>
        /// Each modifier becomes [kind as int, modifier value], matching ReadWeighModifiers.
        /// </summary>
        private void Write(Dictionary<string, object> data, WeightModifier[] value) {
            var modifiers = new List<object>();
            foreach (var modifier in value) {
                var serial = new List<object>();
                serial.Add((int)modifier.ModifierKind);
                serial.Add(modifier.Modifier);
                modifiers.Add(serial);
            }
            data.Add(VALUE_KEY, modifiers);
        }

        /// <summary>
        /// Restores fields from data shaped like Serialize's output. Each type string is resolved
        /// to a Type, the value is converted to it, and the field is set by name. Entries without a
        /// value are skipped, and names no longer on this type are ignored.
        /// </summary>
        public void Deserialize(Dictionary<string, object> actionData) {
            var fieldsList = (actionData[FIELDS_KEY] as List<object>).ConvertAll(item => item as Dictionary<string, object>);
            foreach (var field in fieldsList) {
                if (!field.ContainsKey(VALUE_KEY))
                    continue;
                var fieldName = JsonUtils.JsonGetString(NAME_KEY, field);
                var fieldType = JsonUtils.JsonGetString(TYPE_KEY, field);

                var type = GetFieldType(fieldType);
                object value = null;

                // Enum values are read as names and parsed, so the stored value must be the member
                // name as a string.
                if (type.IsEnum) {
                    value = Enum.Parse(type, (string)field[VALUE_KEY]);
                } else if (type == typeof(AnimationCurve)) {
                    value = ReadAnimationCurve(field[VALUE_KEY]);
                } else if (type == typeof(BlackboardCondition[])) {
                    value = ReadConditions(field[VALUE_KEY]);
                } else if (type == typeof(VariableSerial[])) {
                    value = ReadVariables(field[VALUE_KEY]);
                } else if (type == typeof(BlackboardCondition)) {
                    value = ReadCondition(field[VALUE_KEY]);
                } else if (type == typeof(WeightModifier[])) {
                    value = ReadWeighModifiers(field[VALUE_KEY]);
                } else {
                    // Plain values go through Convert.ChangeType, so a number stored as a double
                    // can still be written into a float or int field.
                    value = Convert.ChangeType(field[VALUE_KEY], type);
                }

                var fieldInfo = GetType().GetField(fieldName);
                if (fieldInfo != null) {
                    fieldInfo.SetValue(this, value);
                }
            }
        }

        private object ReadAnimationCurve(object data) {
            AnimationCurve curve = new AnimationCurve();
            var keyframes = data as List<object>;
            foreach (var frameObj in keyframes) {
                var frame = frameObj as List<object>;
                // Each number is converted separately because the parsed data may hold it as any
                // numeric type.
                var time = (float)Convert.ChangeType(frame[0], typeof(float));
                var value = (float)Convert.ChangeType(frame[1], typeof(float));
                var inTan = (float)Convert.ChangeType(frame[2], typeof(float));
                var outTan = (float)Convert.ChangeType(frame[3], typeof(float));
                curve.AddKey(new Keyframe(time, value, inTan, outTan));
            }
            return curve;
        }

        private object ReadConditions(object data) {
            var conditions = new List<BlackboardCondition>();
            var items = data as List<object>;
            foreach (var item in items) {
                conditions.Add(ReadCondition(item) as BlackboardCondition);
            }
            return conditions.ToArray();
        }

        private object ReadCondition(object data) {
            var serial = data as List<object>;
            // Enums are cast from their stored integer values, so reordering enum members changes
            // how existing data reads.
            var parameter = (Blackboard.Parameters)(int)Convert.ChangeType(serial[0], typeof(int));
            var condition = (Blackboard.Condition)(int)Convert.ChangeType(serial[1], typeof(int));
            var threshold = (int)Convert.ChangeType(serial[2], typeof(int));
            var cond = new BlackboardCondition {
                Parameter = parameter,
                Condition = condition,
                Threshold = threshold
            };
            return cond;
        }

        private object ReadVariables(object data) {
            var variables = new List<VariableSerial>();
            var items = data as List<object>;
            foreach (var item in items) {
                variables.Add(ReadVariable(item));
            }
            return variables.ToArray();
        }

        private VariableSerial ReadVariable(object data) {
            var serial = data as List<object>;
            var parameter = (Blackboard.Parameters)(int)Convert.ChangeType(serial[0], typeof(int));
            var value = (int)Convert.ChangeType(serial[1], typeof(int));
            var condition = new VariableSerial {
                Parameter = parameter,
                Value = value
            };
            return condition;
        }

        private object ReadWeighModifiers(object data) {
            var modifiers = new List<WeightModifier>();
            var items = data as List<object>;
            foreach (var item in items) {
                var serial = item as List<object>;
                var kind = (WeightModifier.Kind)(int)Convert.ChangeType(serial[0], typeof(int));
                var value = (float)Convert.ChangeType(serial[1], typeof(float));
                modifiers.Add(new WeightModifier(kind, value));
            }
            return modifiers.ToArray();
        }

        /// <summary>
        /// Splits the type string on spaces. The first part is looked up across the loaded
        /// assemblies, and each further part is taken as a nested type of the previous one.
        /// </summary>
        private Type GetFieldType(string typeString) {
            var split = typeString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var result = FindType(split[0]);
            for (var i = 1; i < split.Length; ++i) {
                result = result.GetNestedType(split[i]);
            }
            return result;
        }
        /// <summary>
        /// Returns the type from the first loaded assembly that knows the full name, or null when
        /// none does.
        /// </summary>
        public static Type FindType(string typeName) {
            var test = AppDomain.CurrentDomain.GetAssemblies();
            for (var i = 0; i < test.Length; ++i) {
                var types = test[i].GetType(typeName);
                if (types != null)
                    return types;
            }
            return null;
        }

        /// <summary>
        /// Makes an instance of the same runtime type, which needs a public parameterless
        /// constructor, and copies each public field. Reference values such as arrays and curves
        /// end up shared with the original.
        /// </summary>
        public ActionBase Clone() {
            var action = Activator.CreateInstance(GetType()) as ActionBase;
            GetType().GetFields().ToList().ForEach(field => field.SetValue(action, field.GetValue(this)));
            return action;
        }
    }
}
