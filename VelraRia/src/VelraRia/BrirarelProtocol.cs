/*
 * Keeps a list of Registrator objects that are started and stopped together with the events sink
 * given to the constructor, and reads a recorder's setup over REST. GetRegistratorConfig chains
 * the two lookups: GetRegistratorInfo fetches the XML config, takes its first server and turns the
 * channels attached to it into CamInfo_brirarel entries, then MakeConfig writes those entries as a
 * Config XML string. Failures come back as ConnectionErrors codes rather than as exceptions. The
 * _restApi field is recreated on each GetRegistratorInfo call and disposed on its exit paths.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;

using Brirarel;
using Brirarel.Common;
using Brirarel.Client;
using static Brirarel.Utils;
using System.Threading.Tasks;
using System.Linq;
using static VelraRia.SDK.RestApiProxy;
using VelraRia.Devices;

namespace VelraRia
{
    public class BrirarelProtocol
    {
        private readonly IBrirarelEvents _BrirarelEvents;

        private readonly CancellationTokenSource _cts;

        /// <summary>
        /// Replaced by each GetRegistratorInfo call.
        /// </summary>
        private SDK.RestApiProxy _restApi;

        public List<Registrator> RegistratorList { get; set; }

        /// <summary>
        /// Written as the Address of the registrator node in MakeConfig; this class never changes
        /// it.
        /// </summary>
        private int _lastAddr = 1;

        public BrirarelProtocol(IBrirarelEvents aEvents)
        {
            _BrirarelEvents = aEvents;
            _cts = new CancellationTokenSource();
            RegistratorList = new List<Registrator>();
        }


        // Перебираем массив RegistratorList, с каждым вызываем процедуру (Initialize - подключиться к новому серверу)
        public void StartConnection()
        {
            // The list has a public setter, so it can have been set to null.
            if (RegistratorList == null) return;
            foreach (var reg in RegistratorList) reg.Initialize(_BrirarelEvents);

        }

        public void StopConnection()
        {
            if (RegistratorList == null) return;
            foreach (var reg in RegistratorList) reg.DoDone();
        }

        /// <summary>
        /// Returns the XML config and a ConnectionErrors code (Connected on success); on a connection
        /// error the text is empty and the code is the ConnectionErrors value cast to int.
        /// </summary>
        public async Task<Tuple<string, int>> GetRegistratorConfig(string HostName, int RestPort, string Login, string Password)
        {
            try
            {
                var result = await GetRegistratorInfo(HostName, RestPort, Login, Password);
                // A null result, or no camera (no server or no channels: MakeConfig has no recorder
                // to describe), falls into the catch and is reported as UnknownError.
                if (result == null || result.Item1?.Count == 0) throw new Exception();
                // A non-null, non-empty list gives the XML text with Connected.
                if (result.Item1 != null) return new Tuple<string, int>(MakeConfig(result.Item1), (int)ConnectionErrors.Connected);
                else return new Tuple<string, int>("", (int)result.Item2);

            }
            catch
            {
                return new Tuple<string, int>("", (int)ConnectionErrors.UnknownError);
            }
        }

        /// <summary>
        /// Reads the first server from the XML config and lists only channels attached to it; with
        /// no server the list is empty and Connected is returned.
        /// </summary>
        public async Task<Tuple<List<CamInfo_brirarel>, ConnectionErrors>> GetRegistratorInfo(string hostName, int restPort, string login, string password)
        {
            try
            {
                var cameras = new List<CamInfo_brirarel>();
                _restApi = new SDK.RestApiProxy(login, password);
                XmlConfig xmlConfig;
                try
                {
                    // An UnauthorizedAccessException from here maps to AuthorizationError. A
                    // cancellation maps to ConnectionError through the outer catch. Anything else
                    // maps to UnknownError.
                    xmlConfig = await SDK.RestApiProxy.GetXmlConfig(hostName, restPort, login, password);
                    var server = xmlConfig.Servers.FirstOrDefault();
                    if (server != null)
                    {
                        // i is a 1-based position among the attached channels, passed as the third
                        // constructor argument. With three attached channels the arguments are 1,
                        // 2 and 3.
                        var i = 1;
                        foreach (var channel in xmlConfig.Channels.Where(x => x.AttachedToServer == server.Id))
                        {
                            // Enabled is the inverse of IsDisabled, and each entry starts in the
                            // VideoRestore state.
                            cameras.Add(new CamInfo_brirarel(channel.Name, channel.Id, i, server.Id)
                            {
                                IsPtz = channel.IsPtzOn,
                                Enabled = !channel.IsDisabled,
                                State = CameraState.VideoRestore,
                            });

                            i++;
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    _restApi.Dispose();
                    ErrorEvent("getRegistratorInfo: ошибка авторизации");
                    return new Tuple<List<CamInfo_brirarel>, ConnectionErrors>(null, ConnectionErrors.AuthorizationError);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    _restApi.Dispose();
                    ErrorEvent("GetRegistratorInfo: " + ex.Message + ", source: " + ex.Source);
                    return new Tuple<List<CamInfo_brirarel>, ConnectionErrors>(null, ConnectionErrors.UnknownError);
                }

                _restApi.Dispose();
                return new Tuple<List<CamInfo_brirarel>, ConnectionErrors>(cameras, ConnectionErrors.Connected);
            }
            catch (OperationCanceledException)
            {
                _restApi.Dispose();
                return new Tuple<List<CamInfo_brirarel>, ConnectionErrors>(null, ConnectionErrors.ConnectionError);
            }
        }

        public string MakeConfig(List<CamInfo_brirarel> info)
        {
            var config = new XElement("Config", "");
            try
            {
                var regParams = new XElement("Params");

                var regNode = new XElement("Node", new XAttribute("DevType", (int)DeviceType.Registrator), new XAttribute("Address", _lastAddr), new XAttribute("Name", "Видеорегистратор 01"));           
                // On an empty list FirstOrDefault gives null and this line throws, so the catch
                // returns the error text. GetRegistratorConfig never passes an empty list.
                Guid regId = info.FirstOrDefault().RegistratorId;
                regParams.Add(new XElement("Param", new XAttribute("ID", "GUIDR"), regId.ToString()));

                var camNodes = new List<XElement>();

                foreach (var el in info)
                {
                    var camParams = new XElement("Params");
                    var camNode = new XElement("Node", new XAttribute("DevType", (int)DeviceType.Camera), new XAttribute("Address", el.Input), new XAttribute("Name", el.Name));

                    // Both flags come from Enabled. An enabled camera gets Disconnected false and
                    // IsActive true.
                    camParams.Add(new XElement("Param", new XAttribute("ID", "Disconnected"), !el.Enabled));

                    camParams.Add(new XElement("Param", new XAttribute("ID", "IsActive"), el.Enabled));

                    camParams.Add(new XElement("Param", new XAttribute("ID", "IsPtz"), el.IsPtz));

                    camParams.Add(new XElement("Param", new XAttribute("ID", "GUIDC"), el.Id.ToString()));

                    camNode.Add(camParams);

                    camNodes.Add(camNode);
                }

                // The Config root holds the registrator's Params first, then one Node per camera,
                // all as direct children.
                config.Add(regParams);
                config.Add(camNodes);

                return config.ToString();
            }
            catch (Exception)
            {
                // Returned in place of the XML, so callers cannot tell it from a config by type.
                return "Ошибка получения информации о регистраторе!";
            }
        }
    }
}
