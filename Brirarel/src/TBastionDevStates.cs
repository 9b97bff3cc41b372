namespace Brirarel;

/// <summary>
/// тип состояния устройства
/// </summary>
internal static class TBastionDevStates
{
    /// <summary>
    /// unknown
    /// </summary>
    public const int pstUnknown = 0;
    /// <summary>
    /// normal
    /// </summary>
    public const int pstNormal = 1;
    /// <summary>
    /// not
    /// </summary>
    public const int pstNot = 2;
    /// <summary>
    /// not active
    /// </summary>
    public const int pstNotActive = 3;
    /// <summary>
    /// alarm
    /// </summary>
    public const int pstAlarm = 4;
    /// <summary>
    /// trouble
    /// </summary>
    public const int pstTrouble = 5;
    /// <summary>
    /// alarm in
    /// </summary>
    public const int pstAlarmIn = 6;
    /// <summary>
    /// alarm out
    /// </summary>
    public const int pstAlarmOut = 7;
    /// <summary>
    /// alarm in limit
    /// </summary>
    public const int pstAlarmInLimit = 8;
    /// <summary>
    /// alarm out limit
    /// </summary>
    public const int pstAlarmOutLimit = 9;
    /// <summary>
    /// crack
    /// </summary>
    public const int pstCrack = 10;
    /// <summary>
    /// crack limit
    /// </summary>
    public const int pstCrackLimit = 11;
    /// <summary>
    /// in
    /// </summary>
    public const int pstIn = 12;
    /// <summary>
    /// in limit
    /// </summary>
    public const int pstInLimit = 13;
    /// <summary>
    /// normal limit
    /// </summary>
    public const int pstNormLimit = 14;
    /// <summary>
    /// not limit
    /// </summary>
    public const int pstNotLimit = 15;
    /// <summary>
    /// not lock limit
    /// </summary>
    public const int pstNotLockLimit = 16;
    /// <summary>
    /// open
    /// </summary>
    public const int pstOpen = 17;
    /// <summary>
    /// opened
    /// </summary>
    public const int pstOpened = 18;
    /// <summary>
    /// open limit
    /// </summary>
    public const int pstOpenLimit = 19;
    /// <summary>
    /// out
    /// </summary>
    public const int pstOut = 20;
    /// <summary>
    /// out limit
    /// </summary>
    public const int pstOutLimit = 21;
    /// <summary>
    /// trouble close
    /// </summary>
    public const int pstTroubleClose = 22;
    /// <summary>
    /// trouble close limit
    /// </summary>
    public const int pstTroubleCloseLimit = 23;
    /// <summary>
    /// trouble open
    /// </summary>
    public const int pstTroubleOpen = 24;
    /// <summary>
    /// trouble open limit
    /// </summary>
    public const int pstTroubleOpenLimit = 25;
    /// <summary>
    /// alarm open half
    /// </summary>
    public const int pstAlarmOpenHalf = 26;
    /// <summary>
    /// alarm open half limit
    /// </summary>
    public const int pstAlarmOpenHalfLimit = 27;
    /// <summary>
    /// alarm not lock
    /// </summary>
    public const int pstAlarmNotLock = 28;
    /// <summary>
    /// open half
    /// </summary>
    public const int pstOpenHalf = 29;
    /// <summary>
    /// open half limit
    /// </summary>
    public const int pstOpenHalfLimit = 30;
    /// <summary>
    /// on
    /// </summary>
    public const int pstOn = 31;
    /// <summary>
    /// off
    /// </summary>
    public const int pstOff = 32;
    /// <summary>
    /// not ready
    /// </summary>
    public const int pstNotReady = 33;
    /// <summary>
    /// active
    /// </summary>
    public const int pstActive = 34;
    /// <summary>
    /// lock
    /// </summary>
    public const int pstLock = 35;
    /// <summary>
    /// not lock
    /// </summary>
    public const int pstNotLock = 36;
    /// <summary>
    /// in force
    /// </summary>
    public const int pstInForce = 37;
    /// <summary>
    /// out force
    /// </summary>
    public const int pstOutForce = 38;
    /// <summary>
    /// alarm trouble
    /// </summary>
    public const int pstAlarmTrouble = 39;
    /// <summary>
    /// entry
    /// </summary>
    public const int pstEntry = 40;
    /// <summary>
    /// record
    /// </summary>
    public const int pstRecord = 41;
    /// <summary>
    /// locked normal
    /// </summary>
    public const int pstLockedNormal = 42;
    /// <summary>
    /// normal locked
    /// </summary>
    public const int pstNormalLocked = 43;
    /// <summary>
    /// open normal
    /// </summary>
    public const int pstOpenNormal = 44;
    /// <summary>
    /// normal open
    /// </summary>
    public const int pstNormalOpen = 45;
    /// <summary>
    /// open locked
    /// </summary>
    public const int pstOpenLocked = 46;
    /// <summary>
    /// locked open
    /// </summary>
    public const int pstLockedOpen = 47;
    /// <summary>
    /// half armed
    /// </summary>
    public const int pstHalfArmed = 48;
    /// <summary>
    /// prealarm
    /// </summary>
    public const int pstPreAlarm = 49;
}
