/*
 * Keeps an in-memory cache of each device's PersistentState, keyed by sdn, and reads or changes
 * the armed flag stored in the state's SpecificParams. The cache is filled from InfoProxyPart for
 * a driver id, either blocking or asynchronously. All dictionary access goes through
 * _persistantLock. A lookup of an unknown sdn creates and caches an empty state. A changed flag is
 * reported either as an update operation in a client context or directly to a device state
 * observer.
 */
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using Brirarel;
using Brirarel.NetRequests;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrirarelDrv.DriverHost
{
    /// <summary>
    /// Класс снятия/постановки на учёт устройства.
    /// </summary>
    public class DeviceArmedControl : IDeviceArmedControl
    {
        #region Поля.

        readonly object _persistantLock = new object();
        /// <summary>
        /// Filled with Add, so a duplicate sdn in a loaded list throws.
        /// </summary>
        readonly Dictionary<int, PersistentState> _persistantStatesMap = new Dictionary<int, PersistentState>();

        #endregion

        #region Конструкторы.

        public DeviceArmedControl(IDriverInfoProxyPart driverInfoProxy)
        {
            this.InfoProxyPart = driverInfoProxy;
        }

        #endregion 

        #region IDeviceArmedControl

        /// <summary>
        /// Устанавливает параметры устройства.
        /// </summary>
        public void SetArmed(IClientUpdateContext context, int sdn, bool value)
        {
            PersistentState state = GetPersistantState(sdn);

            // The operation is added only when the flag actually changes, so repeated calls with
            // the same value add nothing.
            if (state.IsDeviceArmed() != value)
            {
                state.SetArmed(value);
                context.AddOperation(UpdateOperation.Update(state));
            }
        }

        /// <summary>
        /// Прокси информации драйвера.
        /// </summary>
        public IDriverInfoProxyPart InfoProxyPart { get; }

        /// <summary>
        /// Взят ли устройство на учёт.
        /// </summary>
        public bool IsDeviceArmed(int sdn)
        {
            return GetPersistantState(sdn).IsDeviceArmed();
        }

        /// <summary>
        /// Устанавливает параметры устройства.
        /// </summary>
        public void SetArmed(IDeviceStateObserver stateObserver, int sdn, bool value)
        {
            PersistentState state = GetPersistantState(sdn);

            // Unlike the context overload, a state whose BoolValues is null is written and pushed
            // even when the read flag already matches. For example, passing false for such a state
            // still notifies the observer.
            if (state.Data.BoolValues == null || state.IsDeviceArmed() != value)
            {
                state.SetArmed(value);
                stateObserver.UpdatePersistentState(sdn, state.Data);
            }
        }

        /// <summary>
        /// Загружает состояния синхронно
        /// </summary>
        public void LoadStatesSync(int din, CancellationToken token)
        {
            try
            {
                // The lock is held while blocking on the proxy's result, so other cache users wait
                // for the whole load. A cancelled token throws before Clear and leaves the old
                // cache intact.
                lock (_persistantLock)
                {
                    token.ThrowIfCancellationRequested();
                    _persistantStatesMap.Clear();

                    foreach (var state in InfoProxyPart.GetDriverPersistentStateListAsync(din, token).Result)
                        _persistantStatesMap.Add(state.Sdn, state);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, including a duplicate sdn or a fault wrapped in
                // AggregateException by Result. The cache may then hold only part of the list.
                Utils.ErrorEvent(e.Message + e.StackTrace + e.InnerException?.ToString());
            }
        }

        /// <summary>
        /// Загружает состояния.
        /// </summary>
        public async Task LoadStatesAsync(int din, CancellationToken token)
        {
            try
            {
                // The list is fetched without holding the lock, and the cache is replaced under
                // the lock on a pool thread. If the token is cancelled before that task starts,
                // the old cache stays.
                var statesList = await InfoProxyPart.GetDriverPersistentStateListAsync(din, token);

                await Task.Run(() =>
                {
                    lock (_persistantLock)
                    {
                        _persistantStatesMap.Clear();
                        foreach (var state in statesList)
                            _persistantStatesMap.Add(state.Sdn, state);
                    }
                }, token);
            }
            catch (Exception e)
            {
                Utils.ErrorEvent(e.Message + e.StackTrace + e.InnerException?.ToString());
            }
        }
        #endregion

        #region Методы

        public PersistentState GetPersistantState(int sdn)
        {
            lock (_persistantLock)
            {
                if (_persistantStatesMap.TryGetValue(sdn, out PersistentState state))
                    return state;

                //Либо этого состояния ещё нет, либо нет даже устройства.
                state = new PersistentState { Sdn = sdn, Data = new SpecificParams() };
                _persistantStatesMap.Add(sdn, state);
                return state;
            }
        }

        public bool CheckStatesMap()
        {
            lock (_persistantLock)
            {
                // Any GetPersistantState lookup adds an entry, so this returns true after a lookup
                // even if no load has happened.
                if (_persistantStatesMap.Count > 0)
                    return true;
                else
                    return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Stores the armed flag as the "IsArmed" value in a state's Data. Both SetArmed overloads and
    /// IsDeviceArmed go through it.
    /// </summary>
    public static class PersistentStateEx
    {
        /// <summary>
        /// Имя свойства устройства, отвечающего за снятие объекта с учёта.
        /// </summary>
        public const string ArmedPropertyName = "IsArmed";

        /// <summary>
        /// Возвращает значение, показывающее, взят ли объект на учёт.
        /// </summary>
        public static bool IsDeviceArmed(this PersistentState state)
        {
            return state.Data.ReadValue(ArmedPropertyName, false);
        }

        /// <summary>
        /// Устанавливает значение, показывающее, взят ли объект на учёт.
        /// </summary>
        public static void SetArmed(this PersistentState state, bool value)
        {
            state.Data.WriteValue(ArmedPropertyName, value);
        }
    }
}
