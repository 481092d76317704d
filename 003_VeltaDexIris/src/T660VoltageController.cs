/*
 * Drives a 16-channel DAC and reads back a 16-channel voltage and temperature ADC through USB
 * control transfers issued by the parent UsbFpgaCore, and switches power rails by writing a
 * bitmask to an FPGA register. Requested volts become DAC counts either through a fixed scaling
 * formula or, once LoadCalibrationTable has been called, by interpolating between calibration
 * entries, and the requested values are kept in targetVoltages. Every read method goes through
 * GetADCCounts, which retries the request and splits the 64-byte reply into voltage and
 * temperature halves. Most read methods then raise NoAdcResponseEvent or BadAdcResponseEvent when
 * the transfer fails or returns no bytes. PowerOn and PowerOff sequence the rails under one lock,
 * and isPowerOn decides whether GetTemperatures checks readings at all.
 */
namespace VeltaDex.Iris
{
    using System;
    using System.Collections.Generic;
    using VeltaDex.Global;
    using VeltaDex.USB;

    public class IrisVoltageControllerException : ApplicationException
    {
        public IrisVoltageControllerException() { }

        public IrisVoltageControllerException(string message) : base(message) { }

        public IrisVoltageControllerException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class T660VoltageController
    {
        public const int ChannelCount = 16;
        public const int V39Channel = 15;
        /// <summary>
        /// Evaluates to 12: DAC channels 0 to 11 are the ones the single-voltage overloads drive,
        /// channels 12 to 14 are left at zero counts by them, and channel 15 is V39Channel.
        /// </summary>
        public const int HeadChannelCount = V39Channel - 3;

        /// <summary>
        /// Bits of the power-enable register; members can be OR'ed, e.g. Head0 | Head1 = 3, and
        /// pass unchanged through the byte overloads of PowerEnable and PowerDisable.
        /// </summary>
        [Flags]
        public enum PowerChannels
        {
            Head0 = 1,
            Head1 = 2,
            Head2 = 4,
            Head3 = 8,
            Head4 = 0x10,
            Head5 = 0x20,
            V39 = 0x40
        }

        /// <summary>
        /// bRequest codes for the parent's control transfers; each is sent with value and index 0.
        /// </summary>
        private enum VendorRequestCodes
        {
            SetHeadVoltage = 0xC0,
            GetHeadVoltage = 0xC1,
            SetHeadVoltageCounts = 0xC2
        }
        
        /// <summary>
        /// FPGA register that receives the whole activePowerChannels mask on every enable or
        /// disable.
        /// </summary>
        private const byte powerEnableRegister = 0x18;
        
        /// <summary>
        /// Held only by PowerOn and PowerOff so their rail sequences do not interleave; direct
        /// PowerEnable or PowerDisable calls do not take it.
        /// </summary>
        private object voltageSyncLock = new object();
        
        private UsbFpgaCore parent;
        private bool isPowerOn;
        /// <summary>
        /// Shadow copy of the power-enable register; it is never read back from hardware, so it is
        /// the only record of which rails are on, and each write sends all of it.
        /// </summary>
        private byte activePowerChannels;

        /// <summary>
        /// Null until LoadCalibrationTable runs; while null, GetCalibratedCounts falls back to
        /// CountsFromVoltage.
        /// </summary>
        private List<VoltageCalibrationElement> channelCalibrations;

        /// <summary>
        /// Volts last requested through SetVoltage, indexed by DAC channel; empty after
        /// construction and null after PowerOff.
        /// </summary>
        private List<double> targetVoltages;
        
        /// <summary>
        /// A public delegate field rather than an event, so outside code can also assign or invoke
        /// it; raised only by GetTemperatures.
        /// </summary>
        public GenericEventHandler<TemperatureRangeErrorEventArgs> TemperatureOutOfRangeErrorEvent;
        public event EventHandler NoAdcResponseEvent;
        public event EventHandler BadAdcResponseEvent;
        
        /// <summary>
        /// Starts with power flagged off, every rail bit clear and no calibration table; the
        /// hardware register is not written here.
        /// </summary>
        internal T660VoltageController(UsbFpgaCore parent)
        {
            this.parent = parent;
            this.isPowerOn = false;
            this.activePowerChannels = 0;
            this.targetVoltages = new List<double>();
        }
        
        /// <summary>
        /// Rejects only a null list. The entries are copied, so later changes to the caller's list
        /// do not reach the table, then sorted by CountValue from highest to lowest, the order
        /// GetCalibratedCounts scans.
        /// </summary>
        public void LoadCalibrationTable(List<VoltageCalibrationElement> calibrationList)
        {
            if (calibrationList == null)
            {
                throw new ArgumentException("The calibration table is invalid or corrupt.");
            }

            this.channelCalibrations = new List<VoltageCalibrationElement>(calibrationList);
            this.channelCalibrations.Sort((e1, e2) => { return e2.CountValue - e1.CountValue; });
        }

        /// <summary>
        /// Scales by 4700/104700, divides by 2.5 and multiplies by 4096, truncating. For 31.1 V:
        /// 31.1 * 4700 / 104700 = 1.3961, / 2.5 = 0.5584, * 4096 = 2287 counts.
        /// </summary>
        private int CountsFromVoltage(double voltage)
        {
            double vcc = 2.5;
            double lowVoltage = (voltage * 4700) / 104700;
            return (int)((lowVoltage / vcc) * 4096);
        }

        /// <summary>
        /// Reverses the scaling with 4095 as the full-scale divisor; 2287 counts gives about 31.10
        /// V.
        /// </summary>
        private double VoltageFromCounts(int counts)
        {
            double vcc = 2.5;
            double lowVoltage = (vcc * counts) / 4095;
            return (lowVoltage * 104700) / 4700;
        }

        /// <summary>
        /// Each value is a pair with the high byte first, so the buffer must have even length; a
        /// 32-byte ADC half gives 16 voltages, and an unwritten 0xFF 0xFF pair reads as 65535
        /// counts.
        /// </summary>
        private double[] VoltageFromBytes(byte[] buffer)
        {
            int counts;


            double[] voltages = new double[buffer.Length / 2];
            for (int i = 0; i < buffer.Length; i += 2)
            {
                counts = (buffer[i] << 8) + buffer[i + 1];
                voltages[i / 2] = this.VoltageFromCounts(counts);
            }
            return voltages;
        }

        /// <summary>
        /// Decodes pairs as VoltageFromBytes does, but maps the counts through the temperature
        /// lookup instead of the voltage formula.
        /// </summary>
        private double[] TemperatureFromBytes(byte[] buffer)
        {
            int counts;
            double[] temperatures = new double[buffer.Length / 2];
            for (int i = 0; i < buffer.Length; i += 2)
            {
                counts = (buffer[i] << 8) + buffer[i + 1];
                temperatures[i / 2] = VoltageControllerTemperatureResistanceLookup.CountToTemperature(counts);
            }
            return temperatures;
        }

        private byte[] BytesFromVoltage(double[] voltages)
        {
            int count;
            
            byte[] counts = new byte[voltages.Length * 2];
            for (int i = 0; i < voltages.Length; i++)
            {
                count = CountsFromVoltage(voltages[i]);
                counts[2 * i] = (byte)((count & 0xFF00) >> 8);
                counts[(2 * i) + 1] = (byte)(count);
            }
            return counts;
        }
        /// <summary>
        /// Send raw counts to T660v DAC
        /// </summary>
        public bool SetVoltageCounts(int[] counts)
        {
            // counts must hold at least ChannelCount entries; each is packed high byte first, so
            // only its low 16 bits reach the device, e.g. 2287 (0x08EF) becomes 0x08, 0xEF.
            byte[] data = new byte[32];
            for (int i = 0; i < ChannelCount; i++)
            {
                data[2 * i] = (byte)((counts[i] & 0xFF00) >> 8);
                data[(2 * i) + 1] = (byte)(counts[i]);
            }
            return this.parent.SendControlCodeWrite(data, (byte)VendorRequestCodes.SetHeadVoltageCounts, 0, 0);
        }

        /// <summary>
        /// Writes counts to channels 0 to 11 and v39Counts to channel 15; channels 12 to 14 stay
        /// zero because the buffer is freshly allocated.
        /// </summary>
        public bool SetVoltageCounts(int counts, int v39Counts)
        {
            byte[] data = new byte[32];
            for (int i = 0; i < ChannelCount; i++)
            {
                if (i < HeadChannelCount)
                {
                    data[2 * i] = (byte)((counts & 0xFF00) >> 8);
                    data[(2 * i) + 1] = (byte)(counts);
                }
                else if (i == V39Channel)
                {
                    data[2 * i] = (byte)((v39Counts & 0xFF00) >> 8);
                    data[(2 * i) + 1] = (byte)(v39Counts);
                }
            }
            return this.parent.SendControlCodeWrite(data, (byte)VendorRequestCodes.SetHeadVoltageCounts, 0, 0);
        }

        /// <summary>
        /// Uses the fixed formula, not the calibration table, for every channel. Channels 12 to 14
        /// get zero counts, yet targetVoltages records voltage at those indexes as well; only index
        /// 15 holds v39Voltage.
        /// </summary>
        public bool SetVoltage(double voltage, double v39Voltage)
        {
            int[] counts = new int[T660VoltageController.ChannelCount];

            for (int i = 0; i < T660VoltageController.ChannelCount; i++)
            {
                if (i < T660VoltageController.HeadChannelCount) 
                {
                    counts[i] = this.CountsFromVoltage(voltage);
                }
                else if (i == T660VoltageController.V39Channel)
                {
                    counts[i] = this.CountsFromVoltage(v39Voltage);
                }
            }

            this.targetVoltages = new List<double>();

            for (int i = 0; i < T660VoltageController.ChannelCount; i++)
            {
                targetVoltages.Add(voltage);
            }
            targetVoltages[V39Channel] = v39Voltage;

            return this.SetVoltageCounts(counts);
        }

        public bool SetVoltage(double[] voltages)
        {
            int[] counts = new int[T660VoltageController.ChannelCount];
            // Only the upper bound is checked and V39Channel is exempt; the whole check runs
            // before any counts are computed, so one out-of-range value means nothing is sent.
            double maxHeadVoltage = 31.1;

            // Check for invaild voltages
            for (int i = 0; i < T660VoltageController.ChannelCount && i < voltages.Length; i++)
            {
                if (i != T660VoltageController.V39Channel && voltages[i] > maxHeadVoltage)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Voltages cannot exceed {0} volts.  Channel {1} tried to set {2} volts.", maxHeadVoltage, i, voltages[i]));
                }
            }

            // Calculate the correct counts for the selected voltages
            for (int i = 0; i < T660VoltageController.ChannelCount && i < voltages.Length; i++)
            {
                // Entries past ChannelCount are ignored, and a shorter array leaves the remaining
                // channels at zero counts.
                counts[i] = this.GetCalibratedCounts(voltages[i], i);
            }

            // Stores a copy of the full argument, including any entries past ChannelCount.
            this.targetVoltages = new List<double>(voltages);
            return this.SetVoltageCounts(counts);
        }

        // Calculate counts from voltage using the best calibration element
        private int GetCalibratedCounts(double voltage, int channelIndex)
        {
            int bottomIndex = 0;
            int topIndex = 0;
            int resultCounts = 4095;
            
            if (this.channelCalibrations == null)
            {
                return this.CountsFromVoltage(voltage);
            }

            // Finds the first entry, in descending CountValue order, whose voltage for this
            // channel exceeds the target; topIndex is the entry before it, whose voltage does not
            // exceed the target.
            for (int i = 0; i < this.channelCalibrations.Count; i++)
            {
                if (this.channelCalibrations[i].ChannelVoltages[channelIndex] > voltage)
                {
                    bottomIndex = i;
                    topIndex = i - 1;
                    break;
                }
            }

            // No interpolation in two cases: when no entry exceeds the target, the last (highest)
            // entry's CountValue is taken, and when the very first entry already does, the first
            // entry's.
            if (bottomIndex == 0)
            {
                // After the descending sort, index Count - 1 holds the smallest CountValue;
                // topIndex is -1 when the first entry matched, which selects index 0.
                resultCounts = this.channelCalibrations[topIndex == 0 ? this.channelCalibrations.Count - 1 : bottomIndex].CountValue;
            }
            else
            {
                int count1 = this.channelCalibrations[topIndex].CountValue;
                int count2 = this.channelCalibrations[bottomIndex].CountValue;
                double voltage1 = this.channelCalibrations[topIndex].ChannelVoltages[channelIndex];
                double voltage2 = this.channelCalibrations[bottomIndex].ChannelVoltages[channelIndex];

                // Straight line through (voltage1, count1) and (voltage2, count2); voltage2 is
                // above the target and voltage1 is not, so the divisor is positive. Example:
                // entries (10 V, 3000) and (20 V, 2000) with target 15 V give slope -100, b 4000
                // and a result of 2500.
                double slope = (count2 - count1) / (voltage2 - voltage1);
                double b = count2 - (slope * voltage2);
                resultCounts = (int)(slope * voltage + b);
            }

            // Applied after lookup or interpolation but not on the null-table path, which returns
            // earlier; 2500 counts becomes (int)(2500 * 0.3749...) = 937.
            if (channelIndex == V39Channel)
            {
                double tiaInputScalingFactor = 0.37490627343164207;
                resultCounts = (int)(resultCounts * tiaInputScalingFactor);
            }

            return resultCounts;
        }

        /// <summary>
        /// Makes up to three requests, stopping once one reports success with a positive byte
        /// count. The out buffers are copied after every attempt, so they hold the last reply, and
        /// bytesRead keeps whatever the last call set.
        /// </summary>
        public bool GetADCCounts(out byte[] voltageBuffer, out byte[] temperatureBuffer, out int bytesRead)
        {
            bool result = false;
            byte[] voltages = new byte[64];
            voltageBuffer = new byte[32];
            temperatureBuffer = new byte[32];

            // Initialize the voltages
            for (int i = 0; i < voltages.Length; i++)
            {
                // Prefilled with 0xFF so bytes the device leaves unwritten decode as 65535 counts
                // instead of zero; the fill is not repeated between attempts.
                voltages[i] = 255;
            }

            bytesRead = 0;

            for (int i = 0; i < 3 && !(result && bytesRead > 0); i++)
            {
                result = this.parent.SendControlCodeEx(voltages, (byte)VendorRequestCodes.GetHeadVoltage, 0, 0, ref bytesRead);
                // Bytes 0 to 31 are the 16 voltage channels and bytes 32 to 63 the 16 temperature
                // channels.
                Array.Copy(voltages, 0, voltageBuffer, 0, voltageBuffer.Length);
                Array.Copy(voltages, 32, temperatureBuffer, 0, temperatureBuffer.Length);
                System.Threading.Thread.Sleep(1);
            }
            return result;
        }

        public bool GetADCReading(out double[] voltages, out double[] temperatures)
        {
            byte[] voltageBytes, temperatureBytes;
            int bytesRead;

            bool success = GetADCCounts(out voltageBytes, out temperatureBytes, out bytesRead);

            // A failed transfer and a successful but empty one raise different events; the arrays
            // are decoded from the buffers either way, so only the return value tells the caller
            // whether they came from the device.
            if (!success)
            {
                this.NoAdcResponseEvent.Fire(this);
            }
            else if (bytesRead <= 0)
            {
                this.BadAdcResponseEvent.Fire(this);
            }

            voltages = this.VoltageFromBytes(voltageBytes);
            temperatures = this.TemperatureFromBytes(temperatureBytes);

            return success;

        }

        /// <summary>
        /// Same read and event handling as GetADCReading, returning only the voltage half, even
        /// after a failed read.
        /// </summary>
        public double[] GetVoltages()
        {
            byte[] voltageBytes, temperatureBytes;
            int bytesRead;

            bool success = GetADCCounts(out voltageBytes, out temperatureBytes, out bytesRead);

            if (!success)
            {
                this.NoAdcResponseEvent.Fire(this);
            }
            else if (bytesRead <= 0)
            {
                this.BadAdcResponseEvent.Fire(this);
            }

            return this.VoltageFromBytes(voltageBytes);
        }

        /// <summary>
        /// Returns the stored list itself, so changes by the caller alter targetVoltages; null
        /// after PowerOff.
        /// </summary>
        public List<double> GetTargetVoltages()
        {
            return this.targetVoltages;
        }

        /// <summary>
        /// Raw 32 voltage bytes, high byte first per channel, with the same event handling as
        /// GetVoltages.
        /// </summary>
        public byte[] GetVoltageCounts()
        {
            byte[] voltageBytes, temperatureBytes;
            int bytesRead;

            bool success = GetADCCounts(out voltageBytes, out temperatureBytes, out bytesRead);

            if (!success)
            {
                this.NoAdcResponseEvent.Fire(this);
            }
            else if (bytesRead <= 0)
            {
                this.BadAdcResponseEvent.Fire(this);
            }
            
            return voltageBytes;
        }

        public double[] GetTemperatures()
        {
            double[] temperatures;
            byte[] voltageBytes, temperatureBytes;
            int bytesRead;
            double maxAllowableTemp = 55;
            double minAllowableTemp = 30;

            bool response = GetADCCounts(out voltageBytes, out temperatureBytes, out bytesRead);
            temperatures = this.TemperatureFromBytes(temperatureBytes);
            // The read and decode always happen, but events and the range check only run while
            // power is flagged on.
            if (this.isPowerOn)
            {
                if (!response)
                {
                    this.NoAdcResponseEvent.Fire(this);
                }
                else if (bytesRead <= 0)
                {
                    this.BadAdcResponseEvent.Fire(this);
                }
                else
                {
                    // Only channels 0 to 9 are checked; a reading below 30 or above 55 raises the
                    // event once with all readings and raw bytes and ends the loop, while exactly
                    // 30 or 55 passes.
                    for (int i = 0; i < 10; i++)
                    {
                        if (temperatures[i] < minAllowableTemp || temperatures[i] > maxAllowableTemp)
                        {
                            this.TemperatureOutOfRangeErrorEvent.Fire(this, new TemperatureRangeErrorEventArgs(temperatures, temperatureBytes));
                            break;
                        }
                    }
                }
            }
            return temperatures;
        }

        public byte[] GetTemperatureCounts()
        {
            byte[] voltageBytes, temperatureBytes;
            int bytesRead;

            bool success = GetADCCounts(out voltageBytes, out temperatureBytes, out bytesRead);

            if (!success)
            {
                this.NoAdcResponseEvent.Fire(this);
            }
            else if (bytesRead <= 0)
            {
                this.BadAdcResponseEvent.Fire(this);
            }

            return temperatureBytes;
        }

        public bool PowerOn()
        {
            bool result;  
            lock (voltageSyncLock)
            {
                // When already on, returns true without touching the register. V39 is enabled
                // first and given 100 ms, then heads 0 to 5 follow 10 ms apart, each write
                // carrying the cumulative mask.
                if (!this.isPowerOn)
                {
                    result = PowerEnable(T660VoltageController.PowerChannels.V39);
                    System.Threading.Thread.Sleep(100);
                    result = PowerEnable(T660VoltageController.PowerChannels.Head0);
                    System.Threading.Thread.Sleep(10);
                    result = PowerEnable(T660VoltageController.PowerChannels.Head1);
                    System.Threading.Thread.Sleep(10);
                    result = PowerEnable(T660VoltageController.PowerChannels.Head2);
                    System.Threading.Thread.Sleep(10);
                    result = PowerEnable(T660VoltageController.PowerChannels.Head3);
                    System.Threading.Thread.Sleep(10);
                    result = PowerEnable(T660VoltageController.PowerChannels.Head4);
                    System.Threading.Thread.Sleep(10);
                    result = PowerEnable(T660VoltageController.PowerChannels.Head5);
                    System.Threading.Thread.Sleep(10);
                    
                    // result holds only the Head5 write's outcome; on false, isPowerOn stays false
                    // although the enabled bits remain set in activePowerChannels.
                    if (!result)
                    {
                        return false;
                    }
                    
                    this.isPowerOn = true;
                }
            }
            return true;
        }

        public void PowerOff()
        {
            lock (voltageSyncLock)
            {
                // Runs whether or not power is on. Sets head channels to 0 counts and channel 15
                // to the formula count for 39 V (2868) before any rail drops; heads go off first,
                // then 100 ms later V39, the reverse of PowerOn. Return values are ignored.
                this.SetVoltage(0, 39);
                this.PowerDisable(T660VoltageController.PowerChannels.Head0);
                System.Threading.Thread.Sleep(10);
                this.PowerDisable(T660VoltageController.PowerChannels.Head1);
                System.Threading.Thread.Sleep(10);
                this.PowerDisable(T660VoltageController.PowerChannels.Head2);
                System.Threading.Thread.Sleep(10);
                this.PowerDisable(T660VoltageController.PowerChannels.Head3);
                System.Threading.Thread.Sleep(10);
                this.PowerDisable(T660VoltageController.PowerChannels.Head4);
                System.Threading.Thread.Sleep(10);
                this.PowerDisable(T660VoltageController.PowerChannels.Head5);
                System.Threading.Thread.Sleep(100);
                this.PowerDisable(T660VoltageController.PowerChannels.V39);
                System.Threading.Thread.Sleep(10);
                this.isPowerOn = false;
                // Cleared after SetVoltage stored the 0 and 39 targets, so GetTargetVoltages
                // returns null until the next SetVoltage.
                this.targetVoltages = null;
            }
        }

        public bool PowerEnable(T660VoltageController.PowerChannels channel)
        {
            return this.PowerEnable((byte)channel);
        }

        public bool PowerEnable(byte channel)
        {
            // OR keeps rails that are already on; enabling an active bit rewrites the same value.
            this.activePowerChannels |= channel;
            return this.parent.LoadFpgaRegister(T660VoltageController.powerEnableRegister,this.activePowerChannels);
        }

        public bool PowerDisable(T660VoltageController.PowerChannels channel)
        {
            return this.PowerDisable((byte)channel);
        }

        public bool PowerDisable(byte channel)
        {
            // Clears only the given bits; the cast is needed because ~ applied to a byte yields an
            // int.
            this.activePowerChannels &= (byte)~channel;
            return this.parent.LoadFpgaRegister(T660VoltageController.powerEnableRegister,this.activePowerChannels);
        }

        /// <summary>
        /// Reflects whether PowerOn completed since the last PowerOff, not a hardware readback.
        /// </summary>
        public bool IsPowerOn
        {
            get
            {
                return this.isPowerOn;
            }
        }
    }
}
