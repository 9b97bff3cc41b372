/*
 * Supplies the driver's configuration in two steps. LoadConfigurationDataAsync asks the
 * registrator for its configuration text through the injected net-requests proxy and returns that
 * text as a UTF-8 stream. PrepareConfigurationData turns an XML stream into an XElement.
 * Connection, authorization and unknown errors become TaurusException with code -17, and any other
 * outcome yields an empty stream.
 */
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using Brirarel;
using Brirarel.NetRequests;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace BrirarelDrv.DriverHost
{
    public class ConfigImportExtension : IConfigImportExtension, IConfigExternalSourceExtension
    {
        #region Поля.

        IBrirarelNetRequestsProxy _netRequestsProxy;

        #endregion

        #region Конструкторы.

        public ConfigImportExtension(IBrirarelNetRequestsProxy netRequestsProxy)
        {
            this._netRequestsProxy = netRequestsProxy;
        } 

        #endregion

        #region IConfigExternalSourceExtension

        public XElement PrepareConfigurationData(Stream aInput, IProgressObserver progressObserver, CancellationToken token)
        {
            string stringXElement = "";

            try
            {
                // The document is loaded, written back to text and parsed again, so the returned
                // element is built from that text and is not attached to the loaded XDocument.
                // Progress reaches 0.7 only after loading succeeds.
                stringXElement = XDocument.Load(aInput).ToString();
                progressObserver.Notify(0.7);

                if (stringXElement != "")
                {
                    progressObserver.FinalNotify();
                    return XElement.Parse(stringXElement);
                }
                else
                {
                    var exception = new TaurusException(-17, "Ошибка в конфигурации");
                    exception.Comments = stringXElement;
                    throw exception;
                }
            }
            catch (Exception e)
            {
                // Every failure surfaces as one generic exception with the original kept as
                // InnerException. This includes XML errors from Load, such as those caused by an
                // empty stream.
                throw new Exception("Неверный формат файла конфигурации.", e);
            }
        }

        public async Task<Stream> LoadConfigurationDataAsync(int din, SpecificParams specificParams,
             IProgressObserver progressObserver, CancellationToken token)
        {
            // Item1 carries the configuration text and Item2 carries a ConnectionErrors code as an
            // int.
            var result = await this._netRequestsProxy.GetRegistratorInfo(din, specificParams, token).ConfigureAwait(false);

            if (result != null) 
            {
                switch (result.Item2)
                {
                    case (int)ConnectionErrors.ConnectionError:
                        var exception3 = new TaurusException(-17, "Проверьте настройки подключения, неверный IP-адрес или порт!");
                        exception3.Comments = "Ошибка подключения к видеорегистратору, неверный IP-адрес или порт.";
                        throw exception3;
                    case (int)ConnectionErrors.AuthorizationError:
                        var exception2 = new TaurusException(-17, "Проверьте настройки подключения, неверный логин или пароль");
                        exception2.Comments = "Ошибка подключения к видеорегистратору, ошибка авторизации";
                        throw exception2;
                    case (int)ConnectionErrors.UnknownError:
                        var exception1 = new TaurusException(-17, "Ошибка подлючения к видеорегистратору");
                        exception1.Comments = "При подключении к регистратору произошла неизвестная ошибка, обратитесь в техническую поддержку.";
                        throw exception1;
                    case (int)ConnectionErrors.Connected:
                        // A Connected code with text returns that text as bytes, so "<cfg/>" gives
                        // a six-byte stream. With null text, the switch falls through to the empty
                        // stream below.
                        if(result.Item1 != null){
                            return new MemoryStream(Encoding.UTF8.GetBytes(result.Item1));
                        }
                    break;
                }

                // Codes outside the listed cases give an empty stream, as a null result does,
                // rather than an error.
                return new MemoryStream(Encoding.UTF8.GetBytes(""));
            }
            else
            {
                return new MemoryStream(Encoding.UTF8.GetBytes(""));
            }
            
        }

        #endregion 
    } 
}
