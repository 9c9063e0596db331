/*
 * Shows the selected drone's big icon, name, capacity and speed, refreshed each time a drone is
 * selected through the base class's selection event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Mine.Drones
{
    public class DroneInformation : DroneScreenComponentBase
    {
        [SerializeField] private RectTransform _pictureParent;  
    
        [SerializeField] private Text _droneName;
        [SerializeField] private Text _capacity;
        [SerializeField] private Text _speed;
    
        private GameObject  _icon;
    
        protected override void OnSelectedDrone(int droneId)
        {
            base.OnSelectedDrone(droneId);
            DroneSettings droneSettings = _droneController.GetDroneSettings(droneId);
        
            // Passing _icon by ref lets the loader destroy the previous drone's icon before it
            // creates the new one.
            DroneIconLoader.LoadIcon(ref _icon, _pictureParent, droneSettings.BigIcon);
        
            _droneName.text = droneSettings.Name;
            _capacity.text  = droneSettings.Capacity.ToString();
            _speed.text     = droneSettings.Speed.ToString();
        }
    }
}
