/*
 * Defines integer-valued enumerations naming controller options, status bit positions, event mask
 * bits, result codes and model numbers. None holds state or behavior. Each member's explicit
 * number is what any cast or serialized form carries, so renumbering a member changes its meaning
 * wherever it is stored or converted. Some enums pair similar names with different numbers, such
 * as model numbers and model indices, so a value must not be cast directly from one of these into
 * another.
 */
using System;

namespace Veltevik {
  //
  // enums
  //

  [Serializable]
  public enum DMC7007IOMAnalogRangeType {
    /// <summary>
    /// Unipolar is 0, so a field of this type left at its default reads as Unipolar, not Bipolar.
    /// </summary>
    Bipolar = 1,
    Unipolar = 0,
  };

  [Serializable]
  public enum DMC7007IOMDirection {
    InputModule = 0,
    OutputModule = 1,
  };

  [Serializable]
  public enum DMC7007IOMType {
    /// <summary>
    /// Analog is 0, so a default-initialized value is Analog.
    /// </summary>
    Digital = 1,
    Analog = 0,
  };

  [Serializable]
  public enum DMCBusCommunicationMethod {
    DelayThread = 0,
    StallThread = 1,
    UsingInterrupts = 2,
  };

  [Serializable]
  public enum DMCBusDataRecordRefreshRate {
    /// <summary>
    /// Each value n above zero stands for 2 to the power n milliseconds: 1 gives 2 ms, 10 gives
    /// 1024 ms and 15 gives 32768 ms.
    /// </summary>
    RefreshRate_None = 0,
    RefreshRate_2ms = 1,
    RefreshRate_4ms = 2,
    RefreshRate_8ms = 3,
    RefreshRate_16ms = 4,
    RefreshRate_32ms = 5,
    RefreshRate_64ms = 6,
    RefreshRate_128ms = 7,
    RefreshRate_256ms = 8,
    RefreshRate_512ms = 9,
    RefreshRate_1024ms = 10,
    RefreshRate_2048ms = 11,
    RefreshRate_4096ms = 12,
    RefreshRate_8192ms = 13,
    RefreshRate_16384ms = 14,
    RefreshRate_32768ms = 15,
  };

  [Serializable]
  public enum DMCCoordMoveStatusBits {
    /// <summary>
    /// The values are 0 to 3, not powers of two, so they cannot be combined with | as flags.
    /// </summary>
    MoveInProgress = 3,
    MotionIsSlewing = 2,
    MotionIsStopping = 1,
    MotionMakingFinalDecel = 0,
  };

  [Serializable]
  public enum DMCCoordPlane {
    SPlane = 0,
    TPlane = 1,
  };

  [Serializable]
  public enum DMCDataRecordAccessMethod {
    DataRecordAccessNone = 0,
    DataRecordAccessDMA = 1,
    DataRecordAccessFIFO = 2,
  };

  [Serializable]
  public enum DMCEIEventMask {
    /// <summary>
    /// Zero is the empty mask, with no event bits set.
    /// </summary>
    UnsolicitedAndUserInterruptOnly = 0,
    /// <summary>
    /// Bits 0 to 7 hold one axis each. AnyAxisComplete is 255, the OR of those eight bits, while
    /// AllAxesComplete is the separate bit 8.
    /// </summary>
    XAxisComplete = 1 << 0,
    YAxisComplete = 1 << 1,
    ZAxisComplete = 1 << 2,
    WAxisComplete = 1 << 3,
    EAxisComplete = 1 << 4,
    FAxisComplete = 1 << 5,
    GAxisComplete = 1 << 6,
    HAxisComplete = 1 << 7,
    AnyAxisComplete = 255,
    AllAxesComplete = 1 << 8,
    ExcessPos = 1 << 9,
    LimitSwitch = 1 << 10,
    AppProgStopped = 1 << 13,
    /// <summary>
    /// Every input member sets bit 15 along with its own bit from 16 to 23, so Input1 is 32768 |
    /// 65536 = 98304. OR-ing the inputs keeps bit 15 once, giving AllInputsOnly = 16744448.
    /// </summary>
    Input1 = (1 << 15) | (1 << 16),
    Input2 = (1 << 15) | (1 << 17),
    Input3 = (1 << 15) | (1 << 18),
    Input4 = (1 << 15) | (1 << 19),
    Input5 = (1 << 15) | (1 << 20),
    Input6 = (1 << 15) | (1 << 21),
    Input7 = (1 << 15) | (1 << 22),
    Input8 = (1 << 15) | (1 << 23),
    AllInputsOnly = Input1 | Input2 | Input3 | Input4 | Input5 | Input6 | Input7 | Input8,
    /// <summary>
    /// The AnyAxisComplete composite is 255 | 512 | 1024 | 8192 = 9983, and the AllAxesComplete one
    /// is 9984. Bits 11, 12 and 14 are set by no member.
    /// </summary>
    AllEventsExceptInputsWithAnyAxisComplete = AnyAxisComplete | AppProgStopped | LimitSwitch | ExcessPos,
    AllEventsExceptInputsWithAllAxesComplete = AllAxesComplete | AppProgStopped | LimitSwitch | ExcessPos,
    AllEventsWithAnyAxisComplete = AllEventsExceptInputsWithAnyAxisComplete | AllInputsOnly,
    AllEventsWithAllAxesComplete = AllEventsExceptInputsWithAllAxesComplete | AllInputsOnly,
  };

  [Serializable]
  public enum DMCErrorCode {
    /* -1 indicates a timeout */
    DMCError_Timeout = -1,
    DMCError_Command = -2,
    DMCError_Controller = -3,
    DMCError_File = -4,
    DMCError_Driver = -5,
    DMCError_Handle = -6,
    DMCError_HModule = -7,
    DMCError_Memory = -8,
    DMCError_Bufferful = -9,
    DMCError_ResponseData = -10,
    DMCError_DMA = -11,
    DMCError_Argument = -12,
    DMCError_DataRecord = -13,
    DMCError_Download = -14,
    DMCError_Firmware = -15,
    DMCError_Conversion = -16,
    DMCError_Resource = -17,
    DMCError_Registry = -18,
    DMCError_Busy = -19,
    DMCError_DeviceDisconnected = -20,
    DMCError_TimingError = -21,
    DMCError_WriteBufferTooLarge = -22,
    DMCError_NoModifyPnpController = -23,
    DMCError_FunctionObsolete = -24,
    DMCError_StreamingCommandInProgress = -25,
    DMCError_DeviceDriverVersionTooOld = -26,
    DMCError_StreamingCommandMustBeSolitary = -27,
    DMCError_FirmwareVersionTooOld = -28,
    DMCError_EthernetNoMoreHandles = -29,
    DMCError_NetworkUnreachable = -30,
    DMCError_UnrecognizedResponse = -31,
    DMCError_NoUnsolMsgForLParam = -32,
    DMCError_InvalidArrayParms = -33,
    /// <summary>
    /// Errors are negative and DMCWarning_Monitor is the only positive value, so value &lt; 0
    /// separates errors from success and the warning. DMCNoError and DMCError_None are both 0, so
    /// Enum.ToString on 0 may return either name.
    /// </summary>
    DMCWarning_Monitor = 1,
    DMCNoError = 0,
    DMCError_None = 0,
  };

  [Serializable]
  public enum DMCEthernetProtocol {
    EthernetProtocolTCP = 0,
    EthernetProtocolUDP = 1,
  };

  [Serializable]
  public enum DMCGenStatusBits {
    EchoOn = 0,
    TraceOn = 1,
    WaitingForInput = 2,
    ProgramRunning = 3,
  };

  [Serializable]
  public enum DMCInputLineInterrupt {
    /// <summary>
    /// These run consecutively from 225 to 232, so line k is Input1 + k - 1. They are plain codes,
    /// unlike the bit masks of DMCEIEventMask.
    /// </summary>
    Input1 = 225,
    Input2 = 226,
    Input3 = 227,
    Input4 = 228,
    Input5 = 229,
    Input6 = 230,
    Input7 = 231,
    Input8 = 232,
  };

  [Serializable]
  public enum DMCIsaDMAChannel {
    DMAChannelNone = 0,
    /// <summary>
    /// Each channel is its number plus one, which leaves 0 for DMAChannelNone.
    /// </summary>
    DMAChannel0 = 1,
    DMAChannel1 = 2,
  };

  [Serializable]
  public enum DMCMotionCompleteAxis {
    /// <summary>
    /// The axes run 208 to 215 in this order, and AllAxes follows at 216.
    /// </summary>
    XAxis = 208,
    YAxis = 209,
    ZAxis = 210,
    WAxis = 211,
    EAxis = 212,
    FAxis = 213,
    GAxis = 214,
    HAxis = 215,
    AllAxes = 216,
  };

  [Serializable]
  public enum DMCProductType {
    /// <summary>
    /// These have no explicit values, so they take 0 to 4 in declaration order. Inserting or
    /// reordering members shifts every later value.
    /// </summary>
    ControllerTypeISABus,
    ControllerTypeSerial,
    ControllerTypePCIBus,
    ControllerTypeUSB,
    ControllerTypeEthernet,
  };

  [Serializable]
  public enum DMCSerialPort {
    /// <summary>
    /// Each member equals its port number, so a cast to int gives the port directly.
    /// </summary>
    SerialPort1 = 1,
    SerialPort2 = 2,
    SerialPort3 = 3,
    SerialPort4 = 4,
    SerialPort5 = 5,
    SerialPort6 = 6,
    SerialPort7 = 7,
    SerialPort8 = 8
  };

  [Serializable]
  public enum DMCSerialPortBaudRate {
    /// <summary>
    /// Each member holds the rate itself, so a cast to int gives bits per second.
    /// </summary>
    BaudRate_300 = 300,
    BaudRate_1200 = 1200,
    BaudRate_9600 = 9600,
    BaudRate_19200 = 19200,
    BaudRate_38400 = 38400,
    BaudRate_115200 = 115200,
  };

  [Serializable]
  public enum DMCSerialPortHandshakeMethod {
    SerialHandshakeHardware = 0,
    SerialHandshakeSoftware = 1,
  };

  [Serializable]
  public enum DMCThreadWaitMsgType {
    InterruptMsgRecvd = 0,
    UnsolicitedMsgRecvd = 1,
    MsgCommHasClosed = 2,
    OtherMsgInQueue = 3,
  };

  [Serializable]
  public enum DMCUserMessage {
    InterruptMsg = 1152,
    UnsolicitedMsg = 1154,
    DMCThreadClosing = 1156,
  };

  [Serializable]
  public enum DMCModelId {
    /// <summary>
    /// Each member equals its model number.
    /// </summary>
    DMCModel_4000 = 4000,
    DMCModel_7007 = 7007,
    DMCModel_3300 = 3300,
    DMCModel_2200 = 2200,
    DMCModel_2102 = 2102,
    DMCModel_2100 = 2100,
    DMCModel_2000 = 2000,
    DMCModel_1806 = 1806,
    DMCModel_1802 = 1802,
    DMCModel_1800 = 1800,
    DMCModel_1700 = 1700,
    DMCModel_1600 = 1600,
    DMCModel_1500 = 1500,
    DMCModel_1417 = 1417,
    DMCModel_1416 = 1416,
    DMCModel_1415 = 1415,
    DMCModel_1414 = 1414,
    DMCModel_1413 = 1413,
    DMCModel_1412 = 1412,
    DMCModel_1411 = 1411,
    DMCModel_1410 = 1410,
    DMCModel_1300 = 1300,
    DMCModel_1200 = 1200,
    DMCModel_1000 = 1000,
    DMCModel_700 =   700,
    DMCModel_600 =   600,
  }

  [Serializable]
  public enum DMCModelIndex {
    /// <summary>
    /// These are 1-based ordinals, not model numbers. The list holds all 26 models of DMCModelId
    /// plus 1425 and 3425, which DMCModelId lacks.
    /// </summary>
    DMCModelIndex_600 =   1,
    DMCModelIndex_700 =   2,
    DMCModelIndex_1000 =  3,
    DMCModelIndex_1200 =  4,
    DMCModelIndex_1300 =  5,
    DMCModelIndex_1410 =  6,
    DMCModelIndex_1411 =  7,
    DMCModelIndex_1412 =  8,
    DMCModelIndex_1413 =  9,
    DMCModelIndex_1414 = 10,
    DMCModelIndex_1415 = 11,
    DMCModelIndex_1416 = 12,
    DMCModelIndex_1417 = 13,
    DMCModelIndex_1425 = 14,
    DMCModelIndex_3425 = 15,
    DMCModelIndex_1500 = 16,
    DMCModelIndex_1600 = 17,
    DMCModelIndex_1700 = 18,
    DMCModelIndex_1800 = 19,
    DMCModelIndex_1802 = 20,
    DMCModelIndex_2000 = 21,
    DMCModelIndex_2100 = 22,
    DMCModelIndex_2102 = 23,
    DMCModelIndex_2200 = 24,
    DMCModelIndex_7007 = 25,
    DMCModelIndex_3300 = 26,
    DMCModelIndex_1806 = 27,
    DMCModelIndex_4000 = 28,
  };

  [Serializable]
  public enum DMCNonPnpModelId {
    /// <summary>
    /// Each of these eleven members has the same number as the DMCModelId member of the same name,
    /// so a cast between the two keeps the model number.
    /// </summary>
    DMCModel_7007 = 7007,
    DMCModel_4000 = 4000,
    DMCModel_3300 = 3300,
    DMCModel_2200 = 2200,
    DMCModel_2102 = 2102,
    DMCModel_2100 = 2100,
    DMCModel_2000 = 2000,
    DMCModel_1500 = 1500,
    DMCModel_1415 = 1415,
    DMCModel_1412 = 1412,
    DMCModel_700  =  700,
  }
}
