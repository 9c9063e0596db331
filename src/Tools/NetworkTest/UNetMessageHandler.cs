/*
 * Declares an empty message handler type with only a parameterless constructor and no behaviour.
 */
using Network;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.Networking;

#pragma warning disable 0618

namespace Tools.NetworkTest
{
    public class UNetMessageHandler
    {
        public UNetMessageHandler()
        {

        }
    }
}
