/*
 * Replicates a component's state from the server to clients. Each subclass declares SyncValue
 * fields, which Awake finds by reflection. Sync broadcasts only the dirty fields, with a bit mask
 * naming which ones follow, and then clears the dirty marks. Each instance listens on a shared
 * command stream and applies only messages whose net id equals its own spawn net id. OnEnable and
 * OnDisable tie that subscription to the component's active state. The ByteArray helpers read and
 * write fixed-size values and a variable-length packed uint at an offset in a raw byte array. Each
 * helper returns the offset just past the bytes it handled.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.Networking;
using System.Reflection;
using RSG.Promises;
using Yarx;

namespace Network
{
    public abstract class AbstractSyncState<TT> : AbstractSpawnable<TT>, ISyncState where TT : BaseData
    {
        /// <summary>
        /// Created by Subscribe and disposed and set to null by Unsubscribe.
        /// </summary>
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Serialize, Deserialize and the flag scans all walk this list in the same order, so the
        /// sender and receiver of one type stay aligned field by field.
        /// </summary>
        private List<SyncFieldInfo> _properties = new List<SyncFieldInfo>();

        protected void Awake()
        {
            LoadAllFields();
        }

        public void LoadAllFields()
        {
            // Reflection does not return private fields declared in base classes, so a private
            // SyncValue field must be declared on the concrete type to be picked up.
            FieldInfo[] infos = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            infos.Each(info =>
            {
                    // Only fields whose declared type derives from SyncValue are synced; every
                    // other field is skipped.
                    bool isSubclass = info.FieldType.IsSubclassOf(typeof(SyncValue));
                    if (false == isSubclass) return;
                    _properties.Add(new SyncFieldInfo(info));
                });
        }
        public abstract short GetMsgType();

        public void Sync()
        {
            // Only the server sends, and only when at least one field changed.
            if (false == NetworkServer.active) return;
            if (false == IsDirty()) return;

            // A zero spawn net id means the object has not been assigned an id yet; the message is
            // skipped with a log entry.
            if (GetSpawnNetId() == 0)
            {
                Debug.Log("FAILED Send sync state message for " + GetType() + " netId == 0");
            }
            else
            {
                SyncStateData syncStateData = SyncStateData.Create(GetSpawnNetId(), this, GetFlags());
                // The target game is chosen from the object's layer, so the object must sit on a
                // layer that maps to a game.
                Game game = Game.GetGameByLayer(GetGameObject().layer);
                game.Broadcast<SyncStateData>(GetMsgType(), syncStateData);
            }

            // Runs on both branches, so changes made while the net id is still 0 are dropped, not
            // kept for a later Sync.
            UnsetDirty();
        }

        private uint GetFlags()
        {
            uint flags = 0;
            // The field values must already be assigned: the cast and the IsDirty read would throw
            // on a null field.
            foreach (SyncFieldInfo info in _properties)
            {
                SyncValue value = (SyncValue) info.Info.GetValue(this);
                if (value.IsDirty)
                {
                    flags |= value.Flag;
                }
            }

            return flags;
        }

        public void UnsetDirty()
        {
            foreach (SyncFieldInfo info in _properties)
            {
                SyncValue value = (SyncValue) info.Info.GetValue(this);
                value.UnsetDirty();
            }
        }

        public bool IsDirty()
        {
            foreach (SyncFieldInfo info in _properties)
            {
                SyncValue value = (SyncValue) info.Info.GetValue(this);
                if (value.IsDirty)
                {
                    return true;
                }
            }

            return false;
        }


        public void Serialize(NetworkWriter writer, uint flag)
        {
            // A flag of 0 means "send whatever is dirty". Callers can pass an explicit mask to
            // force particular fields.
            if (flag == 0)
            {
                flag = GetFlags();
            }
            // The mask goes first so the reader knows which field payloads follow. Example: fields
            // with flags 1, 2 and 4, where only the third is dirty, give mask 4 and one payload.
            writer.WritePackedUInt32(flag);
            foreach (SyncFieldInfo info in _properties)
            {
                SyncValue value = (SyncValue) info.Info.GetValue(this);
                if ((flag & value.Flag) != 0)
                {
                    value.Serialize(writer);
                }
            }
        }

        public void Deserialize(NetworkReader reader)
        {
            uint receivedFlag = reader.ReadPackedUInt32();
            foreach (SyncFieldInfo info in _properties)
            {
                SyncValue value = (SyncValue) info.Info.GetValue(this);
                // Action fields carry no payload on this side. The stream stays aligned only if a
                // SyncAction writes nothing in Serialize, since the receiver just runs the action
                // when its bit is set.
                if (false == value.IsAction())
                {
                    if ((value.Flag & receivedFlag) != 0)
                    {
                        value.Deserialize(reader);
                    }
                }
                else
                {
                    if ((value.Flag & receivedFlag) != 0)
                    {
                        ((SyncAction) value).RunAction();
                    }
                }
            }
        }

        public void Subscribe()
        {
            // Every instance receives every SyncStateData on this stream; OnSyncState keeps the
            // ones for this object.
            _subscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe<SyncStateData>("SyncStateData.syncState", OnSyncState)
            };
        }

        protected void OnEnable()
        {
            Subscribe();
            // Subscribing comes first, so messages that arrive during or after the subclass's
            // update logic are already handled.
            SyncUpdateLogic();
        }

        protected void OnDisable()
        {
            Unsubscribe();
        }

        public abstract void SyncUpdateLogic();

        #region Event

        private void OnSyncState(SyncStateData data)
        {
            // Messages meant for other objects are ignored without reading their payload.
            if (GetSpawnNetId() == data.NetId)
            {
                Deserialize(data.Reader);
            }
        }

        #endregion

        public void Unsubscribe()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }

    /// <summary>
    /// Wraps a reflected SyncValue field so its current value can be read from the owning
    /// component.
    /// </summary>
    public class SyncFieldInfo
    {
        public SyncFieldInfo(FieldInfo info)
        {
            Info = info;
        }

        public FieldInfo Info { get; private set; }
    }

    public static class ByteArray
    {
        /// <summary>
        /// One-element scratch arrays shared by every call; Buffer.BlockCopy moves their raw bytes,
        /// so values are stored in the machine's native byte order.
        /// </summary>
        private static short[] _shortBuffer = new short[1];
        private static ushort[] _ushortBuffer = new ushort[1];
        private static int[] _intBuffer = new int[1];
        private static uint[] _uintBuffer = new uint[1];
        private static float[] _floatBuffer = new float[1];

        public static int Write(this byte[] bytes, int offset, byte value)
        {
            bytes[offset] = value;
            return offset + 1;
        }

        public static int Write(this byte[] bytes, int offset, float value)
        {
            _floatBuffer[0] = value;
            // Copies exactly 4 bytes; the array must have room from offset to offset + 3, or
            // BlockCopy throws.
            Buffer.BlockCopy(_floatBuffer, 0, bytes, offset, 4);
            return offset + 4;
        }

        public static int Write(this byte[] bytes, int offset, int value)
        {
            _intBuffer[0] = value;
            Buffer.BlockCopy(_intBuffer, 0, bytes, offset, 4);
            return offset + 4;
        }

        public static int Write(this byte[] bytes, int offset, uint value)
        {
            _uintBuffer[0] = value;
            Buffer.BlockCopy(_uintBuffer, 0, bytes, offset, 4);
            return offset + 4;
        }

        /// <summary>
        /// Uses a leading marker byte to pick the width. Values up to 240 take one byte, up to 2287
        /// two, up to 67823 three, up to 16777215 four, and anything larger five. ReadPacked
        /// reverses this.
        /// </summary>
        public static int WritePacked(this byte[] bytes, int offset, uint value)
        {
            if (value <= 240)
            {
                offset = bytes.Write(offset, (byte) value);
                return offset;
            }
            // Example: 1000 - 240 = 760, so it writes 760 / 256 + 241 = 243, then 760 % 256 = 248.
            if (value <= 2287)
            {
                offset = bytes.Write(offset, (byte) (((value - 240)/256) + 241));
                offset = bytes.Write(offset, (byte) ((value - 240)%256));
                return offset;
            }
            // Example: 3000 - 2288 = 712, so it writes marker 249, then 712 / 256 = 2, then 712 %
            // 256 = 200.
            if (value <= 67823)
            {
                offset = bytes.Write(offset, (byte) 249);
                offset = bytes.Write(offset, (byte) ((value - 2288)/256));
                offset = bytes.Write(offset, (byte) ((value - 2288)%256));
                return offset;
            }
            // Marker 250 is followed by the low three bytes, least significant first.
            if (value <= 16777215)
            {
                offset = bytes.Write(offset, (byte) 250);
                offset = bytes.Write(offset, (byte) (value & 255));
                offset = bytes.Write(offset, (byte) ((value >> 8) & 255));
                offset = bytes.Write(offset, (byte) ((value >> 16) & 255));
                return offset;
            }

            // Marker 251 is followed by all four bytes, least significant first.
            offset = bytes.Write(offset, (byte) 251);
            offset = bytes.Write(offset, (byte) (value & 255));
            offset = bytes.Write(offset, (byte) ((value >> 8) & 255));
            offset = bytes.Write(offset, (byte) ((value >> 16) & 255));
            offset = bytes.Write(offset, (byte) ((value >> 24) & 255));
            return offset;
        }

        /// <summary>
        /// Returns the byte count WritePacked would use, with the same thresholds, so buffers can
        /// be sized in advance.
        /// </summary>
        public static int GetPackedSize(uint value)
        {
            if (value <= 240)
            {
                return 1;
            }
            if (value <= 2287)
            {
                return 2;
            }
            if (value <= 67823)
            {
                return 3;
            }
            if (value <= 16777215)
            {
                return 4;
            }
            return 5;
        }

        public static int Write(this byte[] bytes, int offset, short value)
        {
            _shortBuffer[0] = value;
            Buffer.BlockCopy(_shortBuffer, 0, bytes, offset, 2);
            return offset + 2;
        }

        public static int Write(this byte[] bytes, int offset, ushort value)
        {
            _ushortBuffer[0] = value;
            Buffer.BlockCopy(_ushortBuffer, 0, bytes, offset, 2);
            return offset + 2;
        }

        public static int Write(this byte[] bytes, int offset, Vector3 vector)
        {
            offset = bytes.Write(offset, vector.x);
            offset = bytes.Write(offset, vector.y);
            offset = bytes.Write(offset, vector.z);
            return offset;
        }

        public static int Write(this byte[] bytes, int offset, Quaternion quaternion)
        {
            offset = bytes.Write(offset, quaternion.x);
            offset = bytes.Write(offset, quaternion.y);
            offset = bytes.Write(offset, quaternion.z);
            offset = bytes.Write(offset, quaternion.w);
            return offset;
        }

        public static int Read(this byte[] bytes, int offset, ref byte value)
        {
            value = bytes[offset];
            return offset + 1;
        }

        public static int Read(this byte[] bytes, int offset, ref float value)
        {
            Buffer.BlockCopy(bytes, offset, _floatBuffer, 0, 4);
            value = _floatBuffer[0];
            return offset + 4;
        }

        public static int Read(this byte[] bytes, int offset, ref int value)
        {
            Buffer.BlockCopy(bytes, offset, _intBuffer, 0, 4);
            value = _intBuffer[0];
            return offset + 4;
        }

        public static int Read(this byte[] bytes, int offset, ref uint value)
        {
            Buffer.BlockCopy(bytes, offset, _uintBuffer, 0, 4);
            value = _uintBuffer[0];
            return offset + 4;
        }

        /// <summary>
        /// Reads the marker and then one more byte per width step, returning as soon as the
        /// marker's width is satisfied. A marker of 251 or above reads four data bytes.
        /// </summary>
        public static int ReadPacked(this byte[] bytes, int offset, ref uint value)
        {
            byte marker = 0;
            offset = bytes.Read(offset, ref marker);
            if (marker < 0xf1)
            {
                value = marker;
                return offset;
            }
            byte byte1 = 0;
            offset = bytes.Read(offset, ref byte1);
            // Markers 241 to 248 rebuild the two-byte form. Example: marker 243, byte 248 gives
            // 240 + 256 * 2 + 248 = 1000.
            if ((marker >= 0xf1) && (marker <= 0xf8))
            {
                value = (uint) ((240 + (256*(marker - 241))) + byte1);
                return offset;
            }
            byte byte2 = 0;
            offset = bytes.Read(offset, ref byte2);
            // Example: 249, 2, 200 gives 2288 + 512 + 200 = 3000.
            if (marker == 0xf9)
            {
                value = (uint) ((2288 + (256*byte1)) + byte2);
                return offset;
            }
            byte byte3 = 0;
            offset = bytes.Read(offset, ref byte3);
            if (marker == 0xfa)
            {
                value = (uint) ((byte1 + (byte2 << 8)) + (byte3 << 0x10));
                return offset;
            }
            byte byte4 = 0;
            offset = bytes.Read(offset, ref byte4);
            if (marker < 0xfb)
            {
                throw new IndexOutOfRangeException("ReadPacked() failure: " + marker);
            }
            // Bytes are combined least significant first, mirroring the 251 branch of WritePacked.
            value = (uint) byte1 + ((uint) byte2 << 8) + ((uint) byte3 << 0x10) + ((uint) byte4 << 0x18);
            return offset;
        }

        public static int Read(this byte[] bytes, int offset, ref short value)
        {
            Buffer.BlockCopy(bytes, offset, _shortBuffer, 0, 2);
            value = _shortBuffer[0];
            return offset + 2;
        }

        public static int Read(this byte[] bytes, int offset, ref ushort value)
        {
            Buffer.BlockCopy(bytes, offset, _ushortBuffer, 0, 2);
            value = _ushortBuffer[0];
            return offset + 2;
        }

        /// <summary>
        /// Reads x, y and z in the same order the Vector3 writer stores them, 12 bytes in all.
        /// </summary>
        public static int Read(this byte[] bytes, int offset, ref Vector3 vector)
        {
            offset = bytes.Read(offset, ref vector.x);
            offset = bytes.Read(offset, ref vector.y);
            offset = bytes.Read(offset, ref vector.z);
            return offset;
        }

        public static int Read(this byte[] bytes, int offset, ref Quaternion quaternion)
        {
            offset = bytes.Read(offset, ref quaternion.x);
            offset = bytes.Read(offset, ref quaternion.y);
            offset = bytes.Read(offset, ref quaternion.z);
            offset = bytes.Read(offset, ref quaternion.w);
            return offset;
        }
    }
}
