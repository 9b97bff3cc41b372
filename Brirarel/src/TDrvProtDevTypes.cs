namespace Brirarel;

/// <summary>
/// типы устройств
/// </summary>
internal static class TDrvProtDevTypes
{
    /// <summary>
    /// tpSystem
    /// </summary>
    public const int tpSystem = 0;
    /// <summary>
    /// tpUser
    /// </summary>
    public const int tpUser = 0;
    /// <summary>
    /// tpDriverDevice
    /// </summary>
    public const int tpDriverDevice = 0;
    /// <summary>
    /// tpCamera
    /// </summary>
    public const int tpCamera = 1;
    /// <summary>
    /// tpMCam Camera Multisensor
    /// </summary>
    public const int tpMCam = 2;
    /// <summary>
    /// tpDoor Door with alarm input and output
    /// </summary>
    public const int tpDoor = 3;
    /// <summary>
    /// tpGate Gate with alarm input and output
    /// </summary>
    public const int tpGate = 4;
    /// <summary>
    /// tpCU Control Unit
    /// </summary>
    public const int tpCU = 5;
    /// <summary>
    /// tpAlarmInput Alarm Input
    /// </summary>
    public const int tpAlarmInput = 6;
    /// <summary>
    /// tpDetMet Motion Detection Area
    /// </summary>
    public const int tpDetMet = 7;
    /// <summary>
    /// tpFlame
    /// </summary>
    public const int tpFlame = 8;
    /// <summary>
    /// tpKey
    /// </summary>
    public const int tpKey = 9;
    /// <summary>
    /// tpOut
    /// </summary>
    public const int tpOut = 10;
    /// <summary>
    /// tpPlan
    /// </summary>
    public const int tpPlan = 11;
    /// <summary>
    /// tpMap
    /// </summary>
    public const int tpMap = 11;
    /// <summary>
    /// tpZone
    /// </summary>
    public const int tpZone = 12;
    /// <summary>
    /// tpPart
    /// </summary>
    public const int tpPart = 13;
    /// <summary>
    /// tpAdrSmoke
    /// </summary>
    public const int tpAdrSmoke = 14;
    /// <summary>
    /// tpAdrHeat
    /// </summary>
    public const int tpAdrHeat = 15;
    /// <summary>
    /// tpAdrFireKey
    /// </summary>
    public const int tpAdrFireKey = 16;
    /// <summary>
    /// tpAdrSubZone
    /// </summary>
    public const int tpAdrSubZone = 17;
    /// <summary>
    /// tpFireGroup
    /// </summary>
    public const int tpFireGroup = 18;
    /// <summary>
    /// tpReader
    /// </summary>
    public const int tpReader = 19;
    /// <summary>
    /// tpKeyboard
    /// </summary>
    public const int tpKeyboard = 20;
    /// <summary>
    /// tpAlarmZone24h
    /// </summary>
    public const int tpAlarmZone24h = 21;
    /// <summary>
    /// tpTurnstation
    /// </summary>
    public const int tpTurnstation = 22;
    /// <summary>
    /// tpMonitorModule Monitor Module
    /// </summary>
    public const int tpMonitorModule = 23;
    /// <summary>
    /// tpControlModule Control Module
    /// </summary>
    public const int tpControlModule = 24;
    /// <summary>
    /// tpGateway Gateway
    /// </summary>
    public const int tpGateway = 25;
    /// <summary>
    /// tpServer Server
    /// </summary>
    public const int tpServer = 26;
    /// <summary>
    /// tpPartsGroup
    /// </summary>
    public const int tpPartsGroup = 27;
    /// <summary>
    /// tpElsysMBNet Bastion Net
    /// </summary>
    public const int tpElsysMBNet = 28;
    /// <summary>
    /// tpOper Bastion Operator
    /// </summary>
    public const int tpOper = 29;
    /// <summary>
    /// tpPanelUser Bastion User
    /// </summary>
    public const int tpPanelUser = 30;
    /// <summary>
    /// tpLocalPart Bastion Local Parts Management
    /// </summary>
    public const int tpLocalPart = 31;
    /// <summary>
    /// tpAddressDevice
    /// </summary>
    public const int tpAddressDevice = 32;
    /// <summary>
    /// tpRROP Bastion Remote Alarm Panel
    /// </summary>
    public const int tpRROP = 33;
    /// <summary>
    /// tpGlobalPart Bastion Global Parts Management
    /// </summary>
    public const int tpGlobalPart = 34;
    /// <summary>
    /// tpBRoute
    /// </summary>
    public const int tpBRoute = 35;
    /// <summary>
    /// tpBCheckpoint Bastion Checkpoint
    /// </summary>
    public const int tpBCheckpoint = 36;
    /// <summary>
    /// tpVirtual1
    /// </summary>
    public const int tpVirtual1 = 37;
    /// <summary>
    /// tpVirtual2
    /// </summary>
    public const int tpVirtual2 = 38;
    /// <summary>
    /// tpVirtual3
    /// </summary>
    public const int tpVirtual3 = 39;
    /// <summary>
    /// tpElsysMBESubNet Bastion MBE Subnet
    /// </summary>
    public const int tpElsysMBESubNet = 40;
    /// <summary>
    /// tpElsysMBEDevice
    /// </summary>
    public const int tpElsysMBEDevice = 41;
    /// <summary>
    /// tpSerialPort
    /// </summary>
    public const int tpSerialPort = 42;
    /// <summary>
    /// tpGroup
    /// </summary>
    public const int tpGroup = 43;
    /// <summary>
    /// tpCUEsa esa control unit
    /// </summary>
    public const int tpCUEsa = 44;
    /// <summary>
    /// tpCUMesa mesa control unit
    /// </summary>
    public const int tpCUMesa = 45;
    /// <summary>
    /// tpScript
    /// </summary>
    public const int tpScript = 46;
    /// <summary>
    /// tpOPSGroup
    /// </summary>
    public const int tpOPSGroup = 47;
    /// <summary>
    /// tpLamp
    /// </summary>
    public const int tpLamp = 48;
    /// <summary>
    /// tpEmpty
    /// </summary>
    public const int tpEmpty = 255;
}
