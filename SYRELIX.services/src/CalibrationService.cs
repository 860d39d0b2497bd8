/*
 * Runs calibration measurements on an evaluation board. It exposes register addresses, bit masks
 * and limits from application settings, reads the master gain register, picks ADC sample rates and
 * sample counts, captures paired sine and cosine channels in millivolts, and analyses them. The
 * methods chain by their signatures: ReadData's arrays can be smoothed by FilterData and passed to
 * GetPeriodTime, and the period it returns is the periodTime input of
 * CalculateNumberOfSamplesToRead and the PeriodTime of PeriodToSamplerate. Sample rates are
 * ADC_SAMPLERATES values cast to an index into one descending rate table, so a larger index means
 * a slower rate. MaxSamplerate and Periods are shared state that the sample count calculation
 * reads.
 */
using System;
using System.Linq;
using System.Threading;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.services.Interfaces;
using EVKComLIB;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.services
{
    public class CalibrationService:ICalibrationService
    {
        #region Constructor
        /// <summary>
        /// Stores the injected services. Every hardware access in CheckGain and ReadData goes
        /// through _zEvkitComm, and CheckGain also compares device names through _manager.
        /// </summary>
        public CalibrationService(IEventAggregator eventAggregator, IBoardMemoryService boardMemoryService, ICommunicationService communicationService, ISettingsService settingsService, IZEvkitComm zEvkitComm, IManager manager)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => boardMemoryService, () => communicationService, () => settingsService,() => zEvkitComm);
            _eventAggregator = eventAggregator;
            _boardMemoryService = boardMemoryService;
            _communicationService = communicationService;
            _settingsService = settingsService;
            _zEvkitComm = zEvkitComm;
            _manager = manager;
            // Goes through the CalibrationNotWritten setter, which clears all four not-written
            // flags, so the combined getter starts out false.
            CalibrationNotWritten = false;
            GainStageCalibrated = OffsetCalibrated = MismatchCalibrated = false;
        }
        #endregion

        #region Fields
        readonly IBoardMemoryService _boardMemoryService;
        readonly IEventAggregator _eventAggregator;
        readonly ICommunicationService _communicationService;
        readonly ISettingsService _settingsService;
        readonly IZEvkitComm _zEvkitComm;
        readonly IManager _manager;
        /// <summary>
        /// Number of signal periods that CalculateNumberOfSamplesToRead sizes a capture for. With
        /// the default 4 and a 30 ms period, it needs about 120 ms of samples.
        /// </summary>
        private uint _periods = 4;
        private uint _average = 4;
        /// <summary>
        /// Fastest rate that CalculateNumberOfSamplesToRead tries before stepping to slower table
        /// entries.
        /// </summary>
        ADC_SAMPLERATES _maxSamplerate = ADC_SAMPLERATES._125kHz;
        /// <summary>
        /// Sample requests are rounded up to a multiple of this, so 258 points become a request of
        /// 300.
        /// </summary>
        private static readonly uint sampleRequestStep = 50U;
        /// <summary>
        /// Sample counts to read are rounded up to whole chunks of this size, and ReadData waits
        /// until the board's sample index reaches this many before reading.
        /// </summary>
        private static readonly uint samplesPerChunk = 32U;
        /// <summary>
        /// Cost of reading one chunk in OptimalSamplerate's time budget, in the same unit as its
        /// targetTime.
        /// </summary>
        private static readonly int timePerChunk = 10;
        /// <summary>
        /// Rates in Hz, ordered from fastest to slowest. An ADC_SAMPLERATES value cast to int is
        /// the index here, so adding one to an index selects the next slower rate. Index 38 holds
        /// 1600.
        /// </summary>
        private static uint[] _Samplerates = new uint[] { 8000000U, 4000000U, 2000000U, 1600000U, 1000000U, 800000U,
                                                            500000U, 400000U, 320000U, 250000U, 200000U, 160000U,
                                                            125000U, 100000U, 80000U, 64000U, 62500U, 50000U,
                                                            40000U, 32000U, 31250U, 25000U, 20000U, 16000U,
                                                            15625U, 12800U, 12500U, 10000U, 8000U, 6400U,
                                                            6250U, 5000U, 4000U, 3200U, 3125U, 2560U,
                                                            2500U, 2000U, 1600U, 1280U, 1250U, 1000U,
                                                            800U, 640U, 625U, 512U, 500U, 400U
                                                          };
        /// <summary>
        /// Bounds of the index range that PeriodToSamplerate searches. It walks from the max bound
        /// (faster, smaller index) toward the min bound (slower, larger index).
        /// </summary>
        private static readonly ADC_SAMPLERATES _minSupportedSamplerate = ADC_SAMPLERATES._1_6kHz;
        private static readonly ADC_SAMPLERATES _maxSupportedSamplerate = ADC_SAMPLERATES._125kHz;

        #endregion

        #region Properties

        public bool CalibrationNotWritten
        {
            get
            {
                // True when any of the four per-item flags is true.
                return TxCurrentNotWritten || GainStageNotWritten || OffsetNotWritten || MismatchNotWritten;
            }
            set
            {
                // Assigning sets all four flags to the same value, so false clears every item and
                // true marks them all.
                OffsetNotWritten = MismatchNotWritten = value;
                GainStageNotWritten = TxCurrentNotWritten = value;
            }
        }
        public bool TXCurrentCalibrated
        {
            get
            {
                try
                {
                    // Finds the TX current register of the first loaded memory image by its NVM
                    // address and treats "0000" as uncalibrated. If no register matches,
                    // FirstOrDefault returns null and the Value access throws; the catch turns
                    // that into false.
                    return _boardMemoryService.ReadFileMemoryTypes[0].Registers.FirstOrDefault(reg => reg.Address == TXCurrentAddressNVM).Value != "0000";
                }
                catch
                {
                    //On any exception, just return false.
                    return false;
                }
            }
        }
        public bool GainStageCalibrated { get; set; }
        public bool OffsetCalibrated { get; set; }
        public bool MismatchCalibrated { get; set; }
        public bool TxCurrentNotWritten { get; set; }
        public bool GainStageNotWritten { get; set; }
        public bool OffsetNotWritten { get; set; }
        public bool MismatchNotWritten { get; set; }
        /// <summary>
        /// Returns the shared static array itself, not a copy, so writes into it affect every
        /// instance.
        /// </summary>
        public uint[] Samplerates
        {
            get { return _Samplerates; }
        }

        /// <summary>
        /// These limits and the address and mask properties below are read from application
        /// settings on every access, so a changed setting takes effect without re-creating the
        /// service.
        /// </summary>
        public double IdealPkPk3v3
        {
            get { return Properties.Settings.Default.IdealPkPk3v3; }
        }

        public double IdealPkPk5v0
        {
            get { return Properties.Settings.Default.IdealPkPk5v0; }
        }

        public double MaxOutput3v3
        {
            get { return Properties.Settings.Default.MaxOutputSingleEnded3v3; }
        }

        public double MaxOutput5v0
        {
            get { return Properties.Settings.Default.MaxOutputSingleEnded5v0; }
        }

        public double ClippingOutput3v3
        {
            get { return Properties.Settings.Default.ClippingOutput3v3; }
        }

        public double ClippingOutput5v0
        {
            get { return Properties.Settings.Default.ClippingOutput5v0; }
        }

        /// <summary>
        /// Of the master gain entries, CheckGain uses only the SRB address and the bit mask, chosen
        /// between this set and the one whose names end in 2.
        /// </summary>
        public ushort MasterGainAddressNVM
        {
            get { return Properties.Settings.Default.MasterGainAddressNVM; }
        }

        public ushort MasterGainAddressSRB
        {
            get { return Properties.Settings.Default.MasterGainAddressSRB; }
        }

        public ushort MasterGainBitMask
        {
            get { return Properties.Settings.Default.MasterGainBitMask; }
        }

        public ushort MasterGainMaxValue
        {
            get { return Properties.Settings.Default.MasterGainMaxValue; }
        }

        public ushort MasterGainMinValue
        {
            get { return Properties.Settings.Default.MasterGainMinValue; }
        }

        public ushort R1OffsetAddressNVM
        {
            get { return Properties.Settings.Default.R1OffsetAddressNVM; }
        }

        public ushort R2OffsetAddressNVM
        {
            get { return Properties.Settings.Default.R2OffsetAddressNVM; }
        }

        public ushort R1OffsetAddressSRB
        {
            get { return Properties.Settings.Default.R1OffsetAddressSRB; }
        }

        public ushort R2OffsetAddressSRB
        {
            get { return Properties.Settings.Default.R2OffsetAddressSRB; }
        }

        public ushort OffsetPolarityBitMask
        {
            get { return Properties.Settings.Default.OffsetPolarityBitMask; }
        }

        public ushort OffsetValueBitMask
        {
            get { return Properties.Settings.Default.OffsetValueBitMask; }
        }

        /// <summary>
        /// ORs the value and polarity masks, so one mask covers both fields of an offset register.
        /// </summary>
        public ushort OffsetCombinedBitMask
        {
            get { return Convert.ToUInt16(Properties.Settings.Default.OffsetValueBitMask | Properties.Settings.Default.OffsetPolarityBitMask); }
        }

        public ushort OffsetMaxValue
        {
            get { return Properties.Settings.Default.OffsetMaxValue; }
        }

        public ushort OffsetMinValue
        {
            get { return Properties.Settings.Default.OffsetMinValue; }
        }

        public ushort FineGainBitMask
        {
            get { return Properties.Settings.Default.FineGainBitMask; }
        }

        public ushort FineGainMaxValue
        {
            get { return Properties.Settings.Default.FineGainMaxValue; }
        }

        public ushort FineGainMinValue
        {
            get { return Properties.Settings.Default.FineGainMinValue; }
        }

        public ushort R1GainAddressNVM
        {
            get { return Properties.Settings.Default.R1GainAddressNVM; }
        }

        public ushort R2GainAddressNVM
        {
            get { return Properties.Settings.Default.R2GainAddressNVM; }
        }

        public ushort R1GainAddressSRB
        {
            get { return Properties.Settings.Default.R1GainAddressSRB; }
        }

        public ushort R2GainAddressSRB
        {
            get { return Properties.Settings.Default.R2GainAddressSRB; }
        }

        public ushort TXCurrentAddressNVM
        {
            get { return Properties.Settings.Default.TXCurrentAddressNVM; }
        }

        public ushort TXCurrentAddressSRB
        {
            get { return Properties.Settings.Default.TXCurrentAddressSRB; }
        }

        public ushort TXCurrentBitMask
        {
            get { return Properties.Settings.Default.TXCurrentBitMask; }
        }

        public ushort MasterGainAddressNVM2
        {
            get { return Properties.Settings.Default.MasterGainAddressNVM2; }
        }

        public ushort MasterGainAddressSRB2
        {
            get { return Properties.Settings.Default.MasterGainAddressSRB2; }
        }

        public ushort R1OffsetAddressNVM2
        {
            get { return Properties.Settings.Default.R1OffsetAddressNVM2; }
        }

        public ushort R2OffsetAddressNVM2
        {
            get { return Properties.Settings.Default.R2OffsetAddressNVM2; }
        }

        public ushort R1OffsetAddressSRB2
        {
            get { return Properties.Settings.Default.R1OffsetAddressSRB2; }
        }

        public ushort R2OffsetAddressSRB2
        {
            get { return Properties.Settings.Default.R2OffsetAddressSRB2; }
        }

        public ushort OffsetPolarityBitMask2
        {
            get { return Properties.Settings.Default.OffsetPolarityBitMask2; }
        }

        public ushort OffsetValueBitMask2
        {
            get { return Properties.Settings.Default.OffsetValueBitMask2; }
        }

        public ushort OffsetCombinedBitMask2
        {
            get { return Convert.ToUInt16(Properties.Settings.Default.OffsetValueBitMask2 | Properties.Settings.Default.OffsetPolarityBitMask2); }
        }

        public ushort R1GainAddressNVM2
        {
            get { return Properties.Settings.Default.R1GainAddressNVM2; }
        }

        public ushort R2GainAddressNVM2
        {
            get { return Properties.Settings.Default.R2GainAddressNVM2; }
        }

        public ushort R1GainAddressSRB2
        {
            get { return Properties.Settings.Default.R1GainAddressSRB2; }
        }

        public ushort R2GainAddressSRB2
        {
            get { return Properties.Settings.Default.R2GainAddressSRB2; }
        }

        public ushort TXCurrentAddressNVM2
        {
            get { return Properties.Settings.Default.TXCurrentAddressNVM2; }
        }

        public ushort TXCurrentAddressSRB2
        {
            get { return Properties.Settings.Default.TXCurrentAddressSRB2; }
        }

        public ushort MasterGainBitMask2
        {
            get { return Properties.Settings.Default.MasterGainBitMask2; }
        }

        public ushort MasterGainMaxValue2
        {
            get { return Properties.Settings.Default.MasterGainMaxValue2; }
        }

        public ushort MasterGainMinValue2
        {
            get { return Properties.Settings.Default.MasterGainMinValue2; }
        }

        public ushort OffsetMaxValue2
        {
            get { return Properties.Settings.Default.OffsetMaxValue2; }
        }

        public ushort OffsetMinValue2
        {
            get { return Properties.Settings.Default.OffsetMinValue2; }
        }

        /// <summary>
        /// Starting point of CalculateNumberOfSamplesToRead's search. Its cast must be a valid
        /// index into the rate table.
        /// </summary>
        public ADC_SAMPLERATES MaxSamplerate
        {
            get { return _maxSamplerate; }
            set { _maxSamplerate = value; }
        }
        public uint Average
        {
            get { return _average; }
            set { _average = value; }
        }
        /// <summary>
        /// Multiplied by the measured period time to get the capture length in
        /// CalculateNumberOfSamplesToRead.
        /// </summary>
        public uint Periods
        {
            get { return _periods; }
            set { _periods = value; }
        }
        /// <summary>
        /// Master gain (PGA) setting last taken from the chip with CheckGain.
        /// </summary>
        public uint PgaVariable { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Reads the master gain (PGA) setting from the chip's working register. The register
        /// settings spell the hex address in decimal digits, as the calibration wizards read them.
        /// </summary>
        public uint CheckGain()
        {
            // The device named Device_IPS2200 in configuration uses the first address and mask
            // set. Every other device uses the set whose settings end in 2.
            bool is2200 = _manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200;
            ushort address = Convert.ToUInt16((is2200 ? MasterGainAddressSRB : MasterGainAddressSRB2).ToString(), 16);
            int status;
            // Keeps only the bits of the selected master gain mask from the register word.
            return _zEvkitComm.ReadRegister(1, address, out status) & (is2200 ? MasterGainBitMask : MasterGainBitMask2);
        }
        //Data CapSense approach
        public ADC_SAMPLERATES OptimalSamplerate(int bufferTimespan, int targetTime, ADC_SAMPLERATES minSamplerate, ADC_SAMPLERATES maxSamplerate, ref uint samplesToRequest, ref uint samplesToRead, ref uint samplesToProccess)
        {
            // Picks the fastest table rate whose capture of bufferTimespan still fits in the time
            // left after a fixed overhead of 30, then fills the three ref counts for that rate.
            // Each chunk of data is charged as two chunk reads, so the samples that fit are
            // halved.
            ADC_SAMPLERATES selectedSR = minSamplerate;
            int now = 30;
            int spare = targetTime - now;

            // Example: targetTime 200 and bufferTimespan 100 leave spare 170. That is
            // floor(170/10) = 17 chunks, times 32 and halved gives 272 samples, and over 0.1 s
            // that is 2720 points per second.
            double maxDataPointsPerSecond = (int)((Math.Floor(spare / (double)timePerChunk)) * samplesPerChunk / 2.0) / (bufferTimespan / 1000.0);

            // Fallback when spare is not positive or no rate fits the budget: index 38, the 1600
            // entry, whatever minSamplerate is.
            int optimalSamplerateIndex = 38; //1.6kHz

            int selectedSRindex = 0;

            if (spare > 0)
            {
                // Walks from minSamplerate's index toward maxSamplerate's and stops at the first
                // rate over the budget. With 2720 and a start at index 38, it accepts 1600, 2000,
                // 2500 and 2560, stops at 3125, and keeps index 35.
                for (selectedSRindex = (int)minSamplerate; selectedSRindex >= (int)maxSamplerate; selectedSRindex--)
                {
                    if (_Samplerates[selectedSRindex] <= maxDataPointsPerSecond)
                        optimalSamplerateIndex = selectedSRindex;
                    else
                        break;
                }
            }

            selectedSR = (ADC_SAMPLERATES)optimalSamplerateIndex;
            // For 2560 Hz over 100 ms this is 256 points plus 2, giving 258.
            int numberdataPoints = (int)(Samplerates[(int)selectedSR] * (bufferTimespan / 1000.0)) + 2; //+2 for sync

            // 258 points need 9 chunks, doubled to 18, so the read time is 180 and the total is
            // 210. These values are only logged.
            int requestNrOfChunks = (int)(Math.Ceiling(numberdataPoints / (double)samplesPerChunk)) * 2;
            int requestReadTime = requestNrOfChunks * timePerChunk;
            int requestTime = now + requestReadTime;

            // For 258 points: the request rounds up to 300 (a multiple of 50), the read rounds up
            // to 288 (whole chunks of 32), and 258 remain to process.
            samplesToRequest = (uint)(Math.Ceiling(numberdataPoints / (double)sampleRequestStep) * sampleRequestStep);
            samplesToRead = (uint)(Math.Ceiling(numberdataPoints / (double)samplesPerChunk) * samplesPerChunk);
            samplesToProccess = (uint)numberdataPoints;

            Console.WriteLine("timespan={0} | samplerate={1} | samples={2} | chunks = {3} | samplesRQ={4} | samplesRD={5} | time={6}", bufferTimespan, selectedSR, numberdataPoints, requestNrOfChunks, samplesToRequest, samplesToRead, requestTime);

            return selectedSR;
        }

        //Current approach
        public bool PeriodToSamplerate(uint NumberOfPeriods, uint DesiredPointsPerPeriod, double PeriodTime, ref ADC_SAMPLERATES Samplerate, ref double PointsPerPeriod, ref uint PointsToRead)
        {
            // Chooses the table rate closest to the rate that would give DesiredPointsPerPeriod
            // points over NumberOfPeriods periods, then reports the points that rate actually
            // yields. Returns false when that exceeds 10000. The 1000.0 factor treats PeriodTime
            // as milliseconds.
            bool success = false;

            PointsToRead = NumberOfPeriods * DesiredPointsPerPeriod;
            // This cap only shapes the target rate; the final count is recomputed from the chosen
            // rate further down.
            PointsToRead = Math.Min(PointsToRead, 10000);

            double TotalMeasurementTime = PeriodTime * NumberOfPeriods;
            // Example: 4 periods of 10 ms with 100 points each gives 400 points over 40 ms, so the
            // target is 10000 Hz.
            double DesiredSamplerate = Math.Ceiling((1000.0 / TotalMeasurementTime) * PointsToRead);

            int CurrentDeltaToTarget;
            int MinDeltaToTarget = Int32.MaxValue;

            int BestSRIndex = (int)_maxSupportedSamplerate;

            // Stops as soon as the distance to the target stops shrinking. With a target of 10000,
            // it reaches the exact 10000 entry at distance 0 and stops at 8000.
            for (int sampleRateIndex = (int)_maxSupportedSamplerate; sampleRateIndex <= (int)_minSupportedSamplerate; sampleRateIndex++)
            {
                CurrentDeltaToTarget = Math.Abs((int)(Samplerates[sampleRateIndex] - DesiredSamplerate));
                if (CurrentDeltaToTarget >= MinDeltaToTarget)
                    break;

                MinDeltaToTarget = CurrentDeltaToTarget;
                BestSRIndex = sampleRateIndex;
            }

            Samplerate = (ADC_SAMPLERATES)BestSRIndex;

            // For 10000 Hz over 40 ms this gives 400 points, and 100 per period.
            PointsToRead = (uint)(Math.Ceiling((Samplerates[BestSRIndex]) * (TotalMeasurementTime / 1000.0)));
            //Variable for division
            PointsPerPeriod = (double)PointsToRead / NumberOfPeriods;

            // A coarse step between table rates can still push the real count past the cap, which
            // fails the call.
            if (PointsToRead > 10000)
            {
                success = false;
            }
            else
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Converts a signed ADC count to millivolts. It scales by 5040/4096 for the device with
        /// serial number P007 and by 10000/4096 for all others.
        /// </summary>
        public double RawToMv(short raw)
        {
            double result = 0;
            if (_communicationService.SelectedDevice.SerialNumber == "P007")
            {
                // For raw 4096 this gives 5040.
                result = (raw * 5040) / 4096.0; //from vdd to mv
            }
            else
            {
                {
                    // Adding 2048 before dividing by 4096 moves the result 0.5 away from zero. Raw
                    // 100 gives 244.640625 instead of 244.140625, and negative counts are
                    // mirrored. The product fits an int for any short.
                    if (raw >= 0)
                        result = ((raw * 10000) + 2048) / 4096.0;//Round up by 1 LSB (0.1mv) - 
                    else
                        result = ((raw * 10000) - 2048) / 4096.0;//Round up by 1 LSB (0.1mv) - 
                }
            }
            return result;
        }

        /// <summary>
        /// Captures samplesToRead sample pairs from ADC channels 0 and 1 into sinData and cosData
        /// in millivolts. Both arrays are allocated zero-filled first, so a poll timeout or a short
        /// ADC buffer leaves zeros, but only the timeout returns false.
        /// </summary>
        public bool ReadData(ADC_SAMPLERATES samplerate, uint samplesToRead, out double[] sinData, out double[] cosData, int timeToWaitForBuffer = 0, ADC_TRIGGER_MODES triggerMode = ADC_TRIGGER_MODES.FREE_RUNNING)
        {
            ushort[,] adcRaw;
            int i = 0;
            // Example: 288 samples to read become a request of 300.
            uint samplesRequest = (uint)(Math.Ceiling(samplesToRead / (double)sampleRequestStep) * sampleRequestStep);
            int NrOfChunks = (int)(Math.Ceiling(samplesToRead / (double)samplesPerChunk)); //32 samples per chunk, 10ms read time
            int chunkSize = (int)samplesPerChunk;
            sinData = new double[samplesToRead];
            cosData = new double[samplesToRead];
            int polls = 0;
            bool success = true;

            // Work around for Cost Reduction boards
            if (_zEvkitComm.GetIs4Wire())
            {
                // On 4-wire and analog I2C boards the interfaces are reopened before the register
                // read below. The two Initialize calls differ only in their last flag, and each is
                // followed by a 30 ms pause.
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
                Thread.Sleep(30);
            }
            else if (_zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
                Thread.Sleep(30);
            }

            int mstatus = 0;
            // Bit 1 of register 0x0040 becomes the dual mode flag. When it is 0, the converted
            // samples are halved further down. It is read before the reset below closes the
            // interfaces.
            uint dualMode = (_zEvkitComm.ReadRegister(1, 0x0040, out mstatus) & 0x0002) >> 1;
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                // On these boards the interfaces are closed and the IC is reset before the ADC is
                // started.
                _zEvkitComm.CloseInterfaces(); 
                _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
                Thread.Sleep(30);
            }

            // The ADC is stopped and started again before every trigger.
            _zEvkitComm.StopADC();
            _zEvkitComm.StartADC(false, true, false);

            // The trigger asks for the rounded-up count, which is never less than samplesToRead.
            _zEvkitComm.TriggerADC(samplerate, samplesRequest, triggerMode);

            if (timeToWaitForBuffer > 0)
                  Thread.Sleep(timeToWaitForBuffer);

            // Waits until the sample index reports at least one chunk of 32. Thread.Sleep(0) only
            // yields the thread, so the limit of 1000 polls bounds the wait by count, not by time.
            // Passing it skips the read and returns false.
            uint buffSt = _zEvkitComm.GetSampleIndex();
            while (buffSt < 32)
            {
                if (polls++ > 1000)
                {
                    success = false;
                    break;
                }
                    
                Thread.Sleep(0);
                buffSt = _zEvkitComm.GetSampleIndex();
            }
            Console.Write(" :" + buffSt.ToString());
            Console.WriteLine("::");
            if (success)
            {
                // The result is indexed [channel, sample]: channel 0 fills sinData and channel 1
                // fills cosData.
                adcRaw = _zEvkitComm.ReadADC_ALL(samplesToRead);
                int curVDD = _zEvkitComm.GetSelectedVdd();
                int midPointSin = 0;
                int midPointCos = 0;
                // Midpoints are picked by the selected VDD code 1, 2 or 3, and any other code
                // leaves 0. They are subtracted only on 4-wire boards.
                if (curVDD == 1)
                {
                    midPointSin = 2500;
                    midPointCos = 2500;
                }
                else if (curVDD == 2)
                {
                    midPointSin = 1650;
                    midPointCos = 1650;
                }
                else if (curVDD == 3)
                {
                    midPointSin = 900;
                    midPointCos = 900;
                }

                // If fewer samples than samplesToRead come back, nothing is copied, the arrays
                // keep their zeros and success stays true.
                if (adcRaw.GetLength(1) >= samplesToRead)
                {
                    for (i = 0; i < samplesToRead; i++)
                    {
                        // Casting the ushort to Int16 reads values above 32767 as negative counts.
                        // Results are rounded to three decimals, midpoints away from zero.
                        sinData[i] = Math.Round(RawToMv((Int16)adcRaw[0, i]), 3, MidpointRounding.AwayFromZero);
                        if (_zEvkitComm.GetIs4Wire())
                        {
                            sinData[i] -= midPointSin;//Subtract offset
                        }
                        cosData[i] = Math.Round(RawToMv((Int16)adcRaw[1, i]), 3, MidpointRounding.AwayFromZero);
                        if (_zEvkitComm.GetIs4Wire())
                        {
                            cosData[i] -= midPointCos;//Subtract offset
                        }

                        // With the dual mode bit at 0, each value is halved after any midpoint
                        // subtraction.
                        if (dualMode == 0)
                        {
                            sinData[i] = sinData[i] / 2;
                            cosData[i] = cosData[i] / 2;
                        }
                    }
                }
            }

            // Reopens the interfaces after the IC reset, the same way as before the read,
            // including after a timeout.
            if (_zEvkitComm.GetIs4Wire())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
                Thread.Sleep(30);
            }
            else if (_zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
                Thread.Sleep(30);
            }

            return success;
        }

        /// <summary>
        /// Smooths both arrays in place for the given number of passes, replacing each inner point
        /// with the mean of its neighbours; the first and last points never change. Arrays of
        /// unequal length or shorter than 3 return false. Zero passes leave the data unchanged and
        /// return true.
        /// </summary>
        public bool FilterData(ref double[] sin, ref double[] cos, uint numberOfIterateions)
        {

            if (sin.Count() != cos.Count() || sin.Count() < 3 || cos.Count() < 3)
                return false;

            for (int iter = 0; iter < numberOfIterateions; iter++)
            {
                for (int i = 1; i < sin.Count() - 1; i++)
                {
                    // The left neighbour has already been replaced in this pass, so the update
                    // runs forward: [0, 10, 0, 10] becomes [0, 0, 5, 10] after one pass.
                    sin[i] = (sin[i - 1] + sin[i + 1]) / 2;
                    cos[i] = (cos[i - 1] + cos[i + 1]) / 2;
                }
            }
            return true;
        }

        /// <summary>
        /// Measures one period as the sample distance between the first two rising zero crossings,
        /// times the sample interval in milliseconds. A crossing is a sample below zero followed by
        /// one at or above zero. Returns 0 when fewer than two crossings are found or the array has
        /// two or fewer samples.
        /// </summary>
        public double GetPeriodTime(ref double[] data, ADC_SAMPLERATES samplerate, bool dualMode = false)
        {
            double PeriodTime = 0;
            double previous = 0;
            int firstEdge = -1;
            int secondEdge = -1;
            double timeBetweenSamples = 1000.0 / Samplerates[(int)samplerate];
            // In dual mode each sample spans twice the interval.
            if (dualMode)
                timeBetweenSamples *= 2;

            if (data.Count() > 2)
            {
                previous = data[0];
                for (int i = 1; i < data.Count(); i++)
                {
                    if (_zEvkitComm.GetIs4Wire() && _communicationService.SelectedDevice.SerialNumber == "P007")
                    {
                        if (previous < 0 && data[i] >= 0)
                        {
                            if (firstEdge < 0)
                                firstEdge = i;
                            else
                            {
                                secondEdge = i;
                                break;
                            }
                        }
                    }
                    else if (_zEvkitComm.GetIs4Wire() && _communicationService.SelectedDevice.SerialNumber == "")
                    {
                        if (previous < 0 && data[i] >= 0)
                        {
                            if (firstEdge < 0)
                                firstEdge = i;
                            else
                            {
                                secondEdge = i;
                                break;
                            }
                        }
                    }
                    else if (previous < 0 && data[i] >= 0)
                    {
                        if (firstEdge < 0)
                            firstEdge = i;
                        else
                        {
                            secondEdge = i;
                            break;
                        }
                    }
                    // Updated only when the loop does not break, so each step compares a sample
                    // with the one right before it.
                    previous = data[i];
                }
            }
            if (secondEdge > 0)
            {
                // Example: at 10000 Hz the interval is 0.1 ms, so crossings at samples 12 and 112
                // give 10 ms.
                PeriodTime = (timeBetweenSamples * ((double)(secondEdge - firstEdge)));
            }
            return PeriodTime;
        }

        /// <summary>
        /// Starting at MaxSamplerate, steps to slower table entries until Periods periods of
        /// periodTime need at most 10000 samples. On failure, both ref values keep the last ones
        /// the loop reached.
        /// </summary>
        public bool CalculateNumberOfSamplesToRead(double periodTime, ref ADC_SAMPLERATES Samplerate, ref uint NumberOfSamplesToRead)
        {
            Samplerate = MaxSamplerate;

            double SampleTimeMs = 1000.0 / Samplerates[(int)Samplerate];
            // Example: 4 periods of 30 ms need about 120 ms. If MaxSamplerate indexes the 125000
            // entry, that is about 15000 samples, so the loop moves to 100000 (about 12000) and
            // then 80000 (about 9600), which is accepted.
            NumberOfSamplesToRead = (uint)(Math.Ceiling(periodTime * Periods / SampleTimeMs));

            while (NumberOfSamplesToRead > 10000)
            {
                Samplerate = (ADC_SAMPLERATES)((int)Samplerate + 1);
                // Gives up as soon as the next index reaches the 1.6kHz entry, so that rate is
                // never tried. A periodTime of 0 gives 0 samples and succeeds at once.
                if ((int)Samplerate >= (int)ADC_SAMPLERATES._1_6kHz)
                {
                    Console.WriteLine("Target rotating too slow for the desired number of periods to read!");
                    return false;
                }

                SampleTimeMs = 1000.0 / Samplerates[(int)Samplerate];
                NumberOfSamplesToRead = (uint)(Math.Ceiling(periodTime * Periods / SampleTimeMs));
            }
            Console.WriteLine("Period Time: {0} | Samplerate: {1} | SamplesToRead: {2}", periodTime, Samplerate.ToString(), NumberOfSamplesToRead);
            return true;
        }

        /// <summary>
        /// Counts the signal as moving when its peak-to-peak spread exceeds 50, in the units of
        /// dataPoints, which are millivolts for data from ReadData. An empty array makes Max throw
        /// InvalidOperationException.
        /// </summary>
        public bool DetectTargetRotation(ref double[] dataPoints)
        {
            double minMaxReadRange = 50.0;
            double maxValue = dataPoints.Max();
            double minValue = dataPoints.Min();
            return (Math.Abs(minValue - maxValue) > minMaxReadRange) ? true : false;
        }

        #endregion
    }
}
