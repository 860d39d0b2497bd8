using System;
using SYRELIX.domain;
using EVKComLIB;

namespace SYRELIX.services.Interfaces
{
    /// <summary>
    /// Calibration state and chip register layout for gain, offset, mismatch and TX current, plus
    /// sampling and signal helpers.
    /// </summary>
    public interface ICalibrationService
    {
        /// <summary>
        /// The NotWritten flags mark values calibrated in memory but not yet stored to the chip.
        /// </summary>
        bool CalibrationNotWritten { set; get; }

        bool TXCurrentCalibrated { get; }
        bool GainStageCalibrated { get; set; }
        bool OffsetCalibrated { get; set; }
        bool MismatchCalibrated { get; set; }

        bool TxCurrentNotWritten { set; get; }
        bool GainStageNotWritten { set; get; }
        bool OffsetNotWritten { set; get; }
        bool MismatchNotWritten { set; get; }

        /// <summary>
        /// Sample rates available for acquisition, matching the ADC_SAMPLERATES options.
        /// </summary>
        uint[] Samplerates { get; }
        /// <summary>
        /// Target peak-to-peak and limit levels exist per supply voltage, 3.3 V and 5.0 V.
        /// </summary>
        double IdealPkPk3v3
        {
            get;
        }
        double IdealPkPk5v0
        {
            get;
        }
        double MaxOutput3v3
        {
            get;
        }
        double MaxOutput5v0
        {
            get;
        }
        double ClippingOutput3v3
        {
            get;
        }
        double ClippingOutput5v0
        {
            get;
        }
        /// <summary>
        /// NVM addresses refer to non-volatile memory and SRB addresses to the matching working
        /// registers; both must be written for a lasting and immediate change.
        /// </summary>
        ushort MasterGainAddressNVM
        {
            get;
        }
        ushort MasterGainAddressSRB
        {
            get;
        }
        ushort MasterGainBitMask
        {
            get;
        }
        ushort MasterGainMaxValue
        {
            get;
        }
        ushort MasterGainMinValue
        {
            get;
        }
        ushort R1OffsetAddressNVM
        {
            get;
        }
        ushort R2OffsetAddressNVM
        {
            get;
        }
        ushort R1OffsetAddressSRB
        {
            get;
        }
        ushort R2OffsetAddressSRB
        {
            get;
        }
        /// <summary>
        /// Offset is stored as sign-and-magnitude: the polarity mask holds the sign bit, the value
        /// mask the magnitude, and the combined mask both.
        /// </summary>
        ushort OffsetPolarityBitMask
        {
            get;
        }
        ushort OffsetValueBitMask
        {
            get;
        }
        ushort OffsetCombinedBitMask
        {
            get;
        }
        ushort OffsetMaxValue
        {
            get;
        }
        ushort OffsetMinValue
        {
            get;
        }
        ushort R1GainAddressNVM
        {
            get;
        }
        ushort R2GainAddressNVM
        {
            get;
        }
        ushort R1GainAddressSRB
        {
            get;
        }
        ushort R2GainAddressSRB
        {
            get;
        }
        ushort FineGainBitMask
        {
            get;
        }
        ushort FineGainMaxValue
        {
            get;
        }
        ushort FineGainMinValue
        {
            get;
        }
        ushort TXCurrentAddressNVM
        {
            get;
        }
        ushort TXCurrentAddressSRB
        {
            get;
        }
        ushort TXCurrentBitMask
        {
            get;
        }
        /// <summary>
        /// Members ending in 2 describe the second module of a dual-module board, mirroring the
        /// first set.
        /// </summary>
        ushort MasterGainAddressNVM2
        {
            get;
        }
        ushort MasterGainAddressSRB2
        {
            get;
        }
        ushort R1OffsetAddressNVM2
        {
            get;
        }
        ushort R2OffsetAddressNVM2
        {
            get;
        }
        ushort R1OffsetAddressSRB2
        {
            get;
        }
        ushort R2OffsetAddressSRB2
        {
            get;
        }
        ushort OffsetPolarityBitMask2
        {
            get;
        }
        ushort OffsetValueBitMask2
        {
            get;
        }
        ushort OffsetCombinedBitMask2
        {
            get;
        }
        ushort R1GainAddressNVM2
        {
            get;
        }
        ushort R2GainAddressNVM2
        {
            get;
        }
        ushort R1GainAddressSRB2
        {
            get;
        }
        ushort R2GainAddressSRB2
        {
            get;
        }
        ushort TXCurrentAddressNVM2
        {
            get;
        }
        ushort TXCurrentAddressSRB2
        {
            get;
        }
        ushort MasterGainBitMask2
        {
            get;
        }
        ushort MasterGainMaxValue2
        {
            get;
        }
        ushort MasterGainMinValue2
        {
            get;
        }
        ushort OffsetMaxValue2
        {
            get;
        }
        ushort OffsetMinValue2
        {
            get;
        }
        /// <summary>
        /// Upper bound used when the sampling helpers choose a rate.
        /// </summary>
        ADC_SAMPLERATES MaxSamplerate { get; set; }


        /// <summary>
        /// Hiermee kan bepaald worden hoe lang het duurt om uw period te bereiken.
        /// </summary>
        /// <param name="data">Sinus & cosnus arrays.</param>
        /// <param name="samplerate">Huidige samplerate.</param>
        /// <returns> Hoe lang het duurt om eenperiode af te tasten met huidige samplerate </returns>
        double GetPeriodTime(ref double[] data, ADC_SAMPLERATES samplerate, bool dualMode = false);

        /// <summary>
        /// Number of signal periods the sampling calculations aim to capture.
        /// </summary>
        uint Periods { get; set; }

        /// <summary>
        /// Hiermee berekend met welke hoeveelheid samples eenheid gelezen moet worden.
        /// </summary>
        /// <param name="periodTime"> Hoe lang het duurt om eenperiode af te tasten </param>
        /// <param name="Samplerate"> voorkeur van de samplerate </param>
        /// <param name="NumberOfSamplesToRead"> Hoeveel samples moeten er wel afgelezen worden </param>
        bool CalculateNumberOfSamplesToRead(double periodTime, ref ADC_SAMPLERATES Samplerate, ref uint NumberOfSamplesToRead);

        /// <summary>
        /// Hiermee kan het beste sample rate worden bepaald
        /// </summary>
        ADC_SAMPLERATES OptimalSamplerate(int bufferTimespan, int targetTime, ADC_SAMPLERATES minSamplerate, ADC_SAMPLERATES maxSamplerate, ref uint samplesToRequest, ref uint samplesToRead, ref uint samplesToProccess);

        /// <summary>
        /// Hiermee kan een raw integer value naar omgerekend worden naar mV
        /// </summary>
        double RawToMv(Int16 raw);

        /// <summary>
        /// Fills separate sine and cosine arrays; a wait of 0 reads the buffer without waiting
        /// first.
        /// </summary>
        bool ReadData(ADC_SAMPLERATES samplerate, uint samplesToRead, out double[] sinData, out double[] cosData, int timeToWaitForBuffer = 0, ADC_TRIGGER_MODES triggerCh = ADC_TRIGGER_MODES.MODE_REPEATED);

        /// <summary>
        /// Hiermee kan een detectie voorkeur voor het gemiddelde worden aangegeven.
        /// </summary>
        uint Average { get; set; }

        /// <summary>
        /// Looks in the samples for whether the target is turning, which the period-based
        /// calculations need.
        /// </summary>
        bool DetectTargetRotation(ref double[] dataPoints);

        /// <summary>
        /// Berekend de meest ideale samplerate en aantal te lezen samples om een preferred aantal perioden te kunnen lezen.
        /// </summary>
        bool PeriodToSamplerate(uint NumberOfPeriods,
                                uint DesiredPointsPerPeriod,
                                double PeriodTime,
                                ref ADC_SAMPLERATES Samplerate,
                                ref double PointsPerPeriod,
                                ref uint PointsToRead);

        /// <summary>
        /// Master gain (PGA) setting; CheckGain reads it from the chip.
        /// </summary>
        uint PgaVariable { get; set; }
        uint CheckGain();

        /// <summary>
        /// Hiermee kan het hele sample array gefilterd worden
        /// </summary>
        bool FilterData(ref double[] sin, ref double[] cos, uint numberOfIterations);
    }
}
