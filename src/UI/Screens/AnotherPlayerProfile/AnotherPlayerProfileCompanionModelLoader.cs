using Assets.Scripts.Common;
using GamePlay;
using ResourceManagment;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    /// <summary>
    ///  Класс работы с моделью компаньона на экране профиля другого игрока
    ///  На нем используется упрощенная модель без прокачки
    /// </summary>
    public sealed class AnotherPlayerProfileCompanionModelLoader : AnotherPlayerProfileModelLoader<ServerData.Item.Companion>
    {
        /// <summary>
        /// The _previousComanionInfo field is never read or written in this class.
        /// </summary>
        private ServerData.Item.Companion _previousComanionInfo;

        #region Public Methods

        /// <summary>
        /// Load the model, it may load asynchronously
        /// </summary>
        public void LoadModel(ServerData.Item.Companion companionInfo)
        {
            // Throws if companionInfo or its Bot or Unit is null; callers pass null-checked
            // companions.
            LoadModel(companionInfo, companionInfo.Bot.Unit.GetBasePrefabPath());
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Intentionally empty; the companion needs no post-load setup here.
        /// </summary>
        protected override void OnModelLoaded()
        {
        }
        #endregion
    }
}
