/*
 * Adds device control on top of the base archive part. A host request for a camera sdn is resolved
 * through the camera and registrator maps that the base class loads, and is checked against the
 * device's activity and state. It then becomes live video, archive playback or a PTZ panel on the
 * shared video control. Connection events from the net-request proxy restart or stop the matching
 * live window, which is found by the same key that ControlDevice builds. PTZ panel presses return
 * through a nested handler bound to one camera, and the event subscription made in the constructor
 * is removed in Dispose before the base cleanup runs.
 */
using Brirarel.Devices;
using Brirarel.NetRequests;
using System;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Drivers.Video;
using ESprom.Taurus.Logging;
using ESprom.Taurus.Roles.Avalonia;
using ESprom.Taurus.Roles.Avalonia.Bastion.Services;
using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.BastionPart
{
    /// <summary>
    /// Bastion часть драйвера
    /// </summary>
    public class BrirarelBastionPart :
        BrirarelBastionPartBase,
        IControlDeviceHandler
    {
        private readonly IDriversService _driversService;
        private readonly INavigationService _navigationService;
        public BrirarelBastionPart(
            IProxy proxy,
            IDriversService driverService,
            Func<int, IVideoControl> videoControlSource,
            IBrirarelNetRequestsProxy netRequests,
            INavigationService navigationService) : 
            base(proxy, videoControlSource, netRequests)
        {
            _navigationService = navigationService;
            _driversService = driverService;
            // Events that arrive before the base LoadAsync has filled the maps find no camera and
            // are only logged.
            _netRequestsProxy.CameraConnectedEvent += OnCameraConnectedEventHandle;
        }

        /// <summary>
        /// Addresses the command by the camera's Din and Sdn; data carries the value the PTZ panel
        /// supplies with the command.
        /// </summary>
        private void PtzCommandExecute(CameraInfo camera, PtzCommand command, int data)
        {
            _netRequestsProxy.ExecutePtzCommand(
                camera.Din,
                camera.Sdn,
               command,
               data 
           );
        }

        /// <summary>
        /// The camera is looked up by sdn and its registrator by the camera's ParentSdn. If either
        /// is missing, a warning is logged and the request is dropped.
        /// </summary>
        public void ControlDevice(int sdn, int actionCode, DeviceControlSourceEnum source, string parameters)
        {
            if (!_allCameraMap.TryGetValue(sdn, out var camera))
            {
                Logger.LogWarning(DebugName, "ControlDevice Warning: Camera = null!");
                return;
            }

            // A null ParentSdn means there is no registrator to take host, port and credentials
            // from, so no URL can be built.
            if (camera.ParentSdn == null || !_allRegistratorMap.TryGetValue((int)camera.ParentSdn, out var registrator))
            {
                Logger.LogWarning(DebugName, "ControlDevice Warning: Registrator = null!");
                return;
            }
            // Archive requests skip the availability check, so recorded video can still be opened
            // for an inactive or faulted camera.
            if (actionCode != (int)CameraCommands.ShowArchive)
            {
                IDevice device = _driversService.GetDevice(sdn);
                // Live and PTZ requests are refused when the device is inactive or its aggregated
                // state is Not or Trouble.
                if(!device.IsActive || device.State.AggregatedState.Code == (int)DeviceState.Not || device.State.AggregatedState.Code == (int)DeviceState.Trouble)
                {
                    Logger.LogWarning(DebugName, "Camera in Unavailable or Trouble status. Live ControlDevice ignored");
                    return;
                }
            }
            // Action codes that match no case fall through without any effect.
            switch ((CameraCommands)actionCode)
            {
                case CameraCommands.ShowLiveVideo:
                    // The camera's GUIDC is the channel id in the URL; Guid.Parse throws a
                    // FormatException if it is not a valid GUID.
                    LiveVideoParameters video = new LiveVideoParameters(GetLiveVideoUrl(registrator, Guid.Parse(camera.GUIDC)))
                    {
                        Muted = true,
                        IsAlarmWindow = source != DeviceControlSourceEnum.User,
                    };
                    // The key "{registratorSdn}_{cameraSdn}_live" must match the one in
                    // OnCameraConnectedEventHandle, or restart and stop would miss this window.
                    _videoControl.ShowLiveVideo(
                        $"{registrator.Sdn}_{camera.Sdn}_live",
                        camera.Name,
                        video);
                    break;
                case CameraCommands.ShowArchive:
                    // Starts ten minutes before the registrator's current time; calendar false
                    // makes InnerShowArchive play from the end of the last recorded segment
                    // instead, when segments exist.
                    var liveTime = TimeZoneCodes.NowInTimeZone(registrator.TimeZoneCode).AddMinutes(-10);
                    InnerShowArchive(registrator, camera, liveTime, 1, false);
                    break;
                case CameraCommands.ShowPtz:
                    // Cameras without PTZ get an error box instead of a panel; the ?. call skips
                    // it if no navigation service was injected.
                    if (camera.IsPtz)
                    {
                        // Every PTZ feature is offered: pan/tilt, tour, presets, speed and zoom.
                        PtzSettings settings = new PtzSettings
                        {
                            EnablePanTilt = true,
                            EnableTour = true,
                            EnablePresets = true,
                            EnableSpeed = true,
                            EnableZoom = true
                        };
                        _videoControl.ShowPtzControl(
                            camera.Sdn,
                            settings,
                            new PtzHandler(camera, PtzCommandExecute));
                    }
                    else
                    {
                        _navigationService?.ShowErrorMessageBox(
                            "Телеметрия " + camera.Name, 
                            new Exception("У камеры отсутствует или выключено  управление телеметрией!"));
                    }
                    break;
            }
        }

        public override void Dispose()
        {
            // Unsubscribing first keeps connection events from reaching the video control after
            // the base Dispose has disposed it.
            _netRequestsProxy.CameraConnectedEvent -= OnCameraConnectedEventHandle;
            base.Dispose();
        }

        /// <summary>
        /// Item1 is the camera sdn and Item2 a state code. Only Restarting and Lost act on the live
        /// window; any other state is ignored.
        /// </summary>
        private void OnCameraConnectedEventHandle(object sender, Tuple<int, int> args)
        {
            if (!_allCameraMap.TryGetValue(args.Item1, out var camera))
            {
                Logger.LogWarning(DebugName, "ControlDevice Warning: Camera = null!");
                return;
            }

            if (camera.ParentSdn == null || !_allRegistratorMap.TryGetValue((int)camera.ParentSdn, out var registrator))
            {
                Logger.LogWarning(DebugName, "ControlDevice Warning: Registrator = null!");
                return;
            }
            if (args.Item2 == (int)CameraStates.Restarting){
                Logger.LogInfo(DebugName, $"RestartCameraConection: camera - {camera.Name}");
                _videoControl.RestartLiveVideo(
                    $"{registrator.Sdn}_{camera.Sdn}_live",
                    camera.Name);
            }
            else if (args.Item2 == (int)CameraStates.Lost )
            {
                Logger.LogInfo(DebugName, $"StopCameraConection: camera - {camera.Name}");
                _videoControl.StopLiveVideo(
                    $"{registrator.Sdn}_{camera.Sdn}_live",
                    camera.Name);
            }
        }

        /// <summary>
        /// Binds one camera to the panel so each press is routed to PtzCommandExecute for that
        /// camera.
        /// </summary>
        private class PtzHandler : IPtzCommandHandler
        {
            private readonly CameraInfo _camera;
            private readonly Action<CameraInfo, PtzCommand, int> _executeCommandAction;

            public PtzHandler(CameraInfo camera, Action<CameraInfo, PtzCommand, int> executeCommandAction)
            {
                _camera = camera;
                _executeCommandAction = executeCommandAction;
            }

            /// <summary>
            /// The int command is cast to PtzCommand without a range check, and speed is passed on
            /// as the command data.
            /// </summary>
            public void PtzExecuteCommand(int command, int speed)
            {
                _executeCommandAction.Invoke(
                    _camera,
                    (PtzCommand)command,
                    speed
                );
            }
        }

    }
}
