/*
 * Bundles the settings a chest screen is opened with: view mode, event and co-op store flags, the
 * chest itself and an optional citadel context.
 */
using ServerSide.UserInfoComponents;

namespace UI.Screens.Chests
{
    public class ChestScreenContext
    {
        public ChestScreenContext(bool viewMode, bool isEventChest, ChestInfo chest, bool isCoopStore, CitadelChestContext citadelContext = null)
        {
            ViewMode = viewMode;
            IsEventChest = isEventChest;
            Chest = chest;
            CitadelContext = citadelContext;
            IsCoopStore = isCoopStore;
            // Availability is read once here, so later changes to chest.IsAvailable do not show up
            // in Available; chest must not be null.
            Available = chest.IsAvailable;
        }

        public bool ViewMode { get; private set; }
        public bool IsEventChest { get; private set; }
        public ChestInfo Chest { get; private set; }
        public bool Available { get; private set; }
        public CitadelChestContext CitadelContext { get; private set; }
        public bool IsCoopStore { get; private set; }
    }
}
