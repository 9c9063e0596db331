/*
 * Parses an incoming dialog entry that links a hologram character to a dialog and a mission. The
 * dialog and mission are kept as ids and resolved through Storage when read.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;

namespace ServerData
{
    public class IncomingDialog : ContentEntity
    {
        public Storage Storage;
        #region VAR
        public readonly int Id;
        public enum HologramCharacterE
        {
            Roxie,
            Soldier,
            Scientist,
            matreshka, 
            gunner,
            zorin,
            /// <summary>
            /// None sits at int.MaxValue, away from the sequential values of the named characters.
            /// </summary>
            None = int.MaxValue,
        }
        public readonly HologramCharacterE HologramCharacter;
        readonly int _Dialog;
        readonly int _Mission;
        public readonly Boolean BlockTutorial;
        #endregion

        public IncomingDialog(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            #region INIT
            var JsonGet = new JsonUtils.GetValues(data: data);
            JsonGet.Get(out Id, "id");
            // None is the default handed to ParseEnum for this field.
            HologramCharacter = JsonUtils.ParseEnum(data: data, key: "hologramCharacter", defaultValue: HologramCharacterE.None);
            JsonGet.Get(out _Dialog, "dialog");
            JsonGet.Get(out _Mission, "mission");
            JsonGet.Get(out BlockTutorial, "blockTutorial");
            #endregion
        }

        #region Properties
        public Dialogs Dialog
        {
            // A zero or negative id yields null without logging; an unknown positive id logs an
            // error and also yields null.
            get { return GetFrom(Storage.Dialogs, this._Dialog, "Dialog"); }
        }
        public Mission Mission
        {
            get { return GetFrom(Storage.Missions, this._Mission, "Mission"); }
        }
        #endregion
        
    }

}
