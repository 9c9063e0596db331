/*
 * Replicates one animator parameter change, identified by parameter index, with the value held in
 * the field that matches its type. Each factory method sets Type and exactly one value. Serialize
 * writes the index and a type byte, then only the value that type uses. Deserialize reads the type
 * first to decide which value follows. Triggers reuse BoolValue, true for set and false for reset,
 * so a receiver must check Type before reading any value.
 */
using GamePlay.Sync;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class AnimatorParameterData : BaseData
    {
        public const short MsgType = 1069;

        public AnimatorParameterData() { }

        public override short MessageType { get { return AnimatorParameterData.MsgType; } }

        public int Index { get; private set; }

        public AnimatorControllerParameterType Type { get; private set; }

        public bool BoolValue { get; private set; }

        public int IntValue { get; private set; }

        public float FloatValue { get; private set; }

        /// <summary>
        /// A set trigger is sent as type Trigger with BoolValue true. CreateResetTrigger sends the
        /// same type with false.
        /// </summary>
        public static AnimatorParameterData CreateSetTrigger(int index)
        {
            var result = DataFactory.Create<AnimatorParameterData>();
            result.Index = index;
            result.BoolValue = true;
            result.Type = AnimatorControllerParameterType.Trigger;

            return result;
        }

        public static AnimatorParameterData CreateResetTrigger(int index)
        {
            var result = DataFactory.Create<AnimatorParameterData>();
            result.Index = index;
            result.BoolValue = false;
            result.Type = AnimatorControllerParameterType.Trigger;

            return result;
        }

        public static AnimatorParameterData Create(int index, bool value)
        {
            var instance = DataFactory.Create<AnimatorParameterData>();
            instance.Index = index;
            instance.Type = AnimatorControllerParameterType.Bool;
            instance.BoolValue = value;

            return instance;
        }

        public static AnimatorParameterData Create(int index, int value)
        {
            var instance = DataFactory.Create<AnimatorParameterData>();
            instance.Index = index;
            instance.Type = AnimatorControllerParameterType.Int;
            instance.IntValue = value;

            return instance;
        }

        public static AnimatorParameterData Create(int index, float value)
        {
            var instance = DataFactory.Create<AnimatorParameterData>();
            instance.Index = index;
            instance.Type = AnimatorControllerParameterType.Float;
            instance.FloatValue = value;

            return instance;
        }

        /// <summary>
        /// The type byte decides what follows: one boolean for Bool and Trigger, or four bytes for
        /// Int and Float. Value fields not matching the type keep whatever they held before.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            Index = reader.ReadInt32();
            // The parameter type is narrowed to a byte on the wire, and Unity's parameter type
            // values fit in it.
            Type = (AnimatorControllerParameterType)reader.ReadByte();

            if (Type == AnimatorControllerParameterType.Bool || Type == AnimatorControllerParameterType.Trigger)
            {
                BoolValue = reader.ReadBoolean();
            }
            else if (Type == AnimatorControllerParameterType.Int)
            {
                IntValue = reader.ReadInt32();
            }
            else if (Type == AnimatorControllerParameterType.Float)
            {
                FloatValue = reader.ReadSingle();
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Index);
            // The type must be written before the value because Deserialize branches on it. A type
            // outside the four handled ones sends no value at all.
            writer.Write((byte)Type);

            if (Type == AnimatorControllerParameterType.Bool || Type == AnimatorControllerParameterType.Trigger)
            {
                writer.Write(BoolValue);
            }
            else if (Type == AnimatorControllerParameterType.Int)
            {
                writer.Write(IntValue);
            }
            else if (Type == AnimatorControllerParameterType.Float)
            {
                writer.Write(FloatValue);
            }
        }

        public override string EventName
        {
            get
            {
                return "Connector.animatorParameter";
            }
        }
    }
}
