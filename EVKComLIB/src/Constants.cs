using System;

namespace EVKComLIB
{
    /// <summary>
    /// Board kinds taken by EVKComm.DiscoverDevices, DiscoverBIST_Devices and SetTempVidPid as
    /// plain ints: 0 is 0426:1234, 1 is 045B:5678, 2 is the 0426:B71D bootloader and 3 the
    /// 045B:5679 test firmware.
    /// </summary>
    public enum BoardType
    {
        EVK_BOARD_TYPE1 = 0,
        EVK_BOARD_TYPE2 = 1,
        EVK_BOARD_BOOTLOADER = 2,
        EVK_BOARD_TYPE2_TEST_FW = 3
    };

    // 
    // Configure & Data Acquistion 
    // 
    //Each function in the EVK belongs to one of the below categories
    public enum eEVKCapabilities
    {
        /// <summary>
        /// Members with no explicit value count up from 0 in declaration order, and that number is
        /// the function code. Insert new members only at the end, or every later code shifts.
        /// </summary>
        FUNC_VERSION,   // EVK information like EVK Type, MCU part number etc
        FUNC_BOOTLOADER,
        FUNC_GPIO,      // GPIO functionality
        FUNC_I2C,       // I2C Communication 
        FUNC_SPI,       // SPI Communication 
        FUNC_ADC,       // ADC
        FUNC_DAC,       // DAC
        FUNC_SENT,      // SENT Interface
        FUNC_OWI,       // OneWire Interface
        FUNC_LIN,       // LIN Interface
        FUNC_CAN,       // CAN Interface
        FUNC_LEIA_JTAG, // Leia JTAG Interface
        FUNC_IPOS_cJTAG, // IPOS ADC input cJTAG Interface
        FUNC_CORDIC, // CORDIC
        FUNC_IPS_SPI, // IPOS SPI Interface
        FUNC_POWER,   //turn power on/off
        FUNC_QUAD_DEC,//quad decoder
        FUNC_RST,     //reset lines control
        FUNC_DIFF_ADC,
        /// <summary>
        /// FUNC_19 to FUNC_61 only hold places, so FUNC_BIST stays 62 and FUNC_CHANNEL_SEL stays
        /// 63. Adding or removing any member above FUNC_BIST shifts both codes.
        /// </summary>
        FUNC_19,
        FUNC_20,
        FUNC_21,
        FUNC_22,
        FUNC_23,
        FUNC_24,
        FUNC_25,
        FUNC_26,
        FUNC_27,
        FUNC_28,
        FUNC_29,
        FUNC_30,
        FUNC_31,
        FUNC_32,
        FUNC_33,
        FUNC_34,
        FUNC_35,
        FUNC_36,
        FUNC_37,
        FUNC_38,
        FUNC_39,
        FUNC_40,
        FUNC_41,
        FUNC_42,
        FUNC_43,
        FUNC_44,
        FUNC_45,
        FUNC_46,
        FUNC_47,
        FUNC_48,
        FUNC_49,
        FUNC_50,
        FUNC_51,
        FUNC_52,
        FUNC_53,
        FUNC_54,
        FUNC_55,
        FUNC_56,
        FUNC_57,
        FUNC_58,
        FUNC_59,
        FUNC_60,
        FUNC_61,
        /// <summary>
        /// FUNC_BIST gets 62 from its position, not from a literal.
        /// </summary>
        FUNC_BIST,
        FUNC_CHANNEL_SEL,

        /*Following functions are reserved for device utilities*/
        FUNC_CAPABILITY = 0xFF   // Capability of the evk board. i.e, the functions enabled in the evk board. 
    }

    //Structure to hold the device capability descriptor
    [Flags]
    public enum eEVKCapabilityDescrFlags
    {
        /// <summary>
        /// Each flag is one bit in the upper four bits of a byte. A descriptor byte can hold
        /// several at once, e.g. 0x80 | 0x40 | 0x10 = 0xD0 for present, readable and streamable.
        /// </summary>
        FUNCB_PRESENTED = 0x80,
        FUNCB_SUP_READ = 0x40,
        FUNCB_SUP_WRITE = 0x20,
        FUNCB_SUP_STREAM = 0x10,
    }

    // ---------------------------------------
    // SPI
    // ---------------------------------------
    public enum Channels
    {
        /// <summary>
        /// Channel numbers start at 1 in the names, but the wire codes start at 0, so CHANNEL_n is
        /// sent as n - 1.
        /// </summary>
        CHANNEL_1     =   0x00,
        CHANNEL_2     =   0x01,
        CHANNEL_3     =   0x02,
        CHANNEL_4     =   0x03,

        /// <summary>
        /// Names used by the services (Channel1/2) and the output screen (CH0/CH1) for the first
        /// two wire codes.
        /// </summary>
        Channel1      =   0x00,
        Channel2      =   0x01,
        CH0           =   0x00,
        CH1           =   0x01
    };

    /*
    * Type of the communication interfaces supported
    */
    public enum CommInterfaces
    {
        //! This is the default mode on MEMStoII after RESET
        CH_SEL_FUNC_CJTAG	=	0x00,

        //! I2C interface
        CH_SEL_FUNC_I2C		=	0x01,

        // SPI interface
        CH_SEL_FUNC_SPI		=	0x02,

        /// <summary>
        /// 0x03 has no interface assigned.
        /// </summary>
        CH_SEL_FUNC_RESERVED=	0x03
    };

    /*
    * types of the SPI speed supported
    */
    public enum SPI_SPEEDS
    {
        SPI_50		= 0x00,
        SPI_100		= 0x01,
        SPI_400		= 0x02,
        SPI_1000	= 0x03
    };

	public enum BIST_POSITIONS
	{
		/// <summary>
		/// Each position is a single bit, so several positions combine with OR into one 16-bit
		/// mask. For example, AB plus SCL gives 0x0005.
		/// </summary>
		POS_TEST_AB          = 0x0001,
		POS_TEST_CD          = 0x0002,
		POS_TEST_SCL         = 0x0004,
		POS_TEST_SDA         = 0x0008,
		POS_TEST_CSN         = 0x0010,
		POS_TEST_SIN1_CHIP1  = 0x0020,
		POS_TEST_SIN2_CHIP2  = 0x0040,
		POS_TEST_COS1        = 0x0080,
		POS_TEST_COS2        = 0x0100
	};

	/*
    * types of the I2C speed supported
    * Used in EVK commands
    */
	public enum I2C_SPEEDS 
    {
        /// <summary>
        /// Codes are not sorted by speed. 0x00 to 0x03 match SPI_SPEEDS, and the slower speeds were
        /// added after them as 0x04 to 0x07.
        /// </summary>
        I2C_50		= 0x00,
        I2C_100		= 0x01,
        I2C_400		= 0x02,
        I2C_1000	= 0x03,
        I2C_4		= 0x04,
        I2C_8		= 0x05,
        I2C_16		= 0x06,
        I2C_25		= 0x07,
    };
    
    // I²C-/SPI-Such / Communication functions
    public enum I2C_SPI_COMMANDS
    {
        /// <summary>
        /// These codes are the sub-command byte for the I2C and SPI functions, and the same codes
        /// serve both buses.
        /// </summary>
        I2C_SPI_CMD_OPEN = 0x00,
        I2C_SPI_CMD_RW   = 0x01,
        I2C_SPI_CMD_CLOSE = 0x02,
        I2C_SPI_CMD_ISINIT_OK = 0x03
    }

    // ADC functions
    public enum ADC_COMMANDS
    {
        /// <summary>
        /// The values are sub-command numbers under FUNC_ADC.
        /// </summary>
        ADC_CONTROL             = 0,
        ADC_REC                 = 1,
        ADC_READ_REC            = 2,
        ADC_TRIGGER_SET         = 3,
        ADC_GET_SAMPLE_NUM      = 4
    }; 

    // ADC States
    public enum ADC_STATES 
	{
        /// <summary>
        /// ADC_START_DUALCHANNEL starts sampling on both channels, unlike ADC_START.
        /// </summary>
        ADC_STOP          = 0, 
        ADC_START         = 1,
        ADC_START_DUALCHANNEL = 2,
        /// <summary>
        /// The names EVKComm's ADC_Open and DIFF_ADC_Open use for the same two start codes.
        /// </summary>
        ADC_START_SINGLE  = 1,
        ADC_START_DUAL    = 2
    }; 

	/**************************************************************
> * ADC TRIGGER
> **************************************************************/
	public enum ADC_TRIGGER_MODES
	{ 
		/*! disable the trigger given by the host */ 
		OFF = 0, 
		/*! select the trigger 1 */
		TRIGGER_1 = 1,
		/*! select the trigger 2 */
		TRIGGER_2 = 2,
		/*! free run */
		FREE_RUN= 3,

		/// <summary>
		/// Names the services and screens use. The byte goes out as is: 0 no trigger, 1 trigger
		/// on the first channel (SIN / module 1), 2 on the second (COS / module 2), 3 free run.
		/// RISING_EDGE and FALLING_EDGE are chosen by the output screen for device 1 and device 2,
		/// like CH1 and CH3, so they take 1 and 2. MODE_REPEATED, the default of
		/// ICalibrationService.ReadData, takes free run, the default of CalibrationService.ReadData.
		/// </summary>
		ADC_TRIGGER_OFF = 0,
		ADC_TRIGGER_NONE = 0,
		ADC_TRIGGER_MODE_NONE = 0,
		kADCTrigger_NoTrigger = 0,
		ADC_TRIGGER_ON_FIRST_EDGE = 1,
		ADC_TRIGGER_CH1 = 1,
		ADC_TRIGGER_MODE_1 = 1,
		kADCTriggerChannel1 = 1,
		RISING_EDGE = 1,
		ADC_TRIGGER_ON_SECOND_EDGE = 2,
		ADC_TRIGGER_CH3 = 2,
		ADC_TRIGGER_MODE_2 = 2,
		kADCTriggerChannel2 = 2,
		FALLING_EDGE = 2,
		FREE_RUNNING = 3,
		MODE_REPEATED = 3
	};
		
    /*! Defines the sample rate of the ADC*/
	public enum ADC_SAMPLERATES
	{
		/*! 8 MHz */
		ADC_8000000 = 0, 
		/*! 4 MHz */
		ADC_4000000 = 1, 
		/*! 2 MHz  */
		ADC_2000000 = 2,
		/*! 1.6 MHz  */
		ADC_1600000 = 3, 
		/*! 1 MHz  */
		ADC_1000000 = 4, 
		/*! 800 kHz  */
		ADC_800000 = 5,
		/*! 500 kHz  */
		ADC_500000 = 6,
		/*! 400 kHz  */
		ADC_400000 = 7,
		/*! 320 kHz  */
		ADC_320000 = 8, 
		/*! 250 kHz  */
		ADC_250000 = 9,
		/*! 200 kHz  */
		ADC_200000 = 10,
		/*! 160 kHz  */
		ADC_160000 = 11,
		/*! 125 kHz  */
		ADC_125000 = 12, 
		/*! 100 kHz  */
		ADC_100000 = 13, 
		/*! 80.0 kHz  */
		ADC_80000 = 14,
		/*! 64.0 kHz  */
		ADC_64000 = 15,
		/*! 62.5 kHz  */
		ADC_62500 = 16,
		/*! 50 kHz  */
		ADC_50000 = 17, 
		/*! 40 kHz  */
		ADC_40000 = 18,
		/*! 32 kHz  */
		ADC_32000 = 19,
		/*! 31.25 kHz  */
		ADC_31250 = 20,
		/*! 25.0 kHz  */
		ADC_25000 = 21, 
		/*! 20.0 kHz  */
		ADC_20000 = 22, 
		/*! 16.0 kHz  */
		ADC_16000 = 23,
		/*! 15.625 kHz  */
		ADC_15625 = 24,
		/*! 12.8 kHz  */
		ADC_12800 = 25,
		/*! 12.5 kHz  */
		ADC_12500 = 26,
		/*! 10.0 kHz  */
		ADC_10000 = 27, 
		/*! 8.0 kHz  */
		ADC_8000 = 28, 
		/*! 6.4 kHz  */
		ADC_6400 = 29,
		/*! 6.25 kHz  */
		ADC_6250 = 30,
		/*! 5.0 kHz  */
		ADC_5000 = 31,
		/*! 4.0 kHz  */
		ADC_4000 = 32,
		/*! 3.2 kHz  */
		ADC_3200 = 33,
		/*! 3.125 kHz  */
		ADC_3125 = 34,
		/*! 2.56 kHz  */
		ADC_2560 = 35,
		/*! 2.5 kHz  */
		ADC_2500 = 36,
		/*! 2.0 kHz  */
		ADC_2000 = 37,
		/*! 1.6 kHz  */
		ADC_1600 = 38,
		/*! 1.28 kHz  */
		ADC_1280 = 39,
		/*! 1.25 kHz  */
		ADC_1250 = 40,
		/*! 1.00 kHz  */
		ADC_1000 = 41,
		/*! 800 Hz  */
		ADC_800 = 42,
		/*! 640 Hz  */
		ADC_640 = 43,
		/*! 625 Hz  */
		ADC_625 = 44,
		/*! 512 Hz  */
		ADC_512 = 45,
		/*! 500 Hz  */
		ADC_500 = 46,
		/*! 400 Hz  */
		ADC_400 = 47,

		/// <summary>
		/// The same 48 codes under the names the calibration wizards use.
		/// </summary>
		ADC_SR_8000K = 0, SAMPLERATE_8M = 0,
		ADC_SR_4000K = 1, SAMPLERATE_4M = 1,
		ADC_SR_2000K = 2, SAMPLERATE_2M = 2,
		ADC_SR_1600K = 3, SAMPLERATE_1M6 = 3,
		ADC_SR_1000K = 4, SAMPLERATE_1M = 4,
		ADC_SR_800K = 5, SAMPLERATE_800K = 5,
		ADC_SR_500K = 6, SAMPLERATE_500K = 6,
		ADC_SR_400K = 7, SAMPLERATE_400K = 7,
		ADC_SR_320K = 8, SAMPLERATE_320K = 8,
		ADC_SR_250K = 9, SAMPLERATE_250K = 9,
		ADC_SR_200K = 10, SAMPLERATE_200K = 10,
		ADC_SR_160K = 11, SAMPLERATE_160K = 11,
		ADC_SR_125K = 12, SAMPLERATE_125K = 12,
		ADC_SR_100K = 13, SAMPLERATE_100K = 13,
		ADC_SR_80K = 14, SAMPLERATE_80K = 14,
		ADC_SR_64K = 15, SAMPLERATE_64K = 15,
		ADC_SR_62500 = 16, SAMPLERATE_62K5 = 16,
		ADC_SR_50K = 17, SAMPLERATE_50K = 17,
		ADC_SR_40K = 18, SAMPLERATE_40K = 18,
		ADC_SR_32K = 19, SAMPLERATE_32K = 19,
		ADC_SR_31250 = 20, SAMPLERATE_31K25 = 20,
		ADC_SR_25K = 21, SAMPLERATE_25K = 21,
		ADC_SR_20K = 22, SAMPLERATE_20K = 22,
		ADC_SR_16K = 23, SAMPLERATE_16K = 23,
		ADC_SR_15625 = 24, SAMPLERATE_15K625 = 24,
		ADC_SR_12800 = 25, SAMPLERATE_12K8 = 25,
		ADC_SR_12500 = 26, SAMPLERATE_12K5 = 26,
		ADC_SR_10K = 27, SAMPLERATE_10K = 27,
		ADC_SR_8000 = 28, SAMPLERATE_8K = 28,
		ADC_SR_6400 = 29, SAMPLERATE_6K4 = 29,
		ADC_SR_6250 = 30, SAMPLERATE_6K25 = 30,
		ADC_SR_5000 = 31, SAMPLERATE_5K = 31,
		ADC_SR_4000 = 32, SAMPLERATE_4K = 32,
		ADC_SR_3200 = 33, SAMPLERATE_3K2 = 33,
		ADC_SR_3125 = 34, SAMPLERATE_3K125 = 34,
		ADC_SR_2560 = 35, SAMPLERATE_2K56 = 35,
		ADC_SR_2500 = 36, SAMPLERATE_2K5 = 36,
		ADC_SR_2000 = 37, SAMPLERATE_2K = 37,
		ADC_SR_1600 = 38, SAMPLERATE_1K6 = 38,
		ADC_SR_1280 = 39, SAMPLERATE_1K28 = 39,
		ADC_SR_1250 = 40, SAMPLERATE_1K25 = 40,
		ADC_SR_1000 = 41, SAMPLERATE_1K = 41,
		ADC_SR_800 = 42, SAMPLERATE_800 = 42,
		ADC_SR_640 = 43, SAMPLERATE_640 = 43,
		ADC_SR_625 = 44, SAMPLERATE_625 = 44,
		ADC_SR_512 = 45, SAMPLERATE_512 = 45,
		ADC_SR_500 = 46, SAMPLERATE_500 = 46,
		ADC_SR_400 = 47, SAMPLERATE_400 = 47,

		/// <summary>
		/// Names used by the calibration service and the screens. _125kHz, _1_6kHz and SAMPLERATE_10KHZ
		/// name rates of the table. The others name rates the table does not hold and take the code
		/// of the nearest rate in it: 781.25 kHz gives 800 kHz, 48.828125 kHz gives 50 kHz,
		/// 12.20703125 kHz gives 12.5 kHz, 1.8189 kSPS gives 2 kHz, 24 MHz (a test mode) gives
		/// 8 MHz and 91.553 SPS gives 400 Hz, the slowest rate.
		/// </summary>
		_125kHz = 12,
		_1_6kHz = 38,
		SAMPLERATE_10KHZ = 27,
		ADC_SAMPLERATE_781_25kHz = 5,
		ADC_SAMPLERATE_48_828125kHz = 17,
		ADC_SAMPLERATE_12_20703125kHz = 26,
		kSamplerate_1_8189kSPS = 37,
		SAMPLERATE_24MHZ_TESTMODE1 = 0,
		kSamplerate_91_553sps = 47
	}; 

		/*! Defines the run mode of the ADC*/

	public enum ADC_RUNMODES
	{
		/*! ADC free runs*/
		ADC_RUNMODE_FREERUN = 0,
		/*! ADC runs based on trigger*/
		ADC_RUNMODE_TRIGGER = 1,
	}; 

	/*Parameter to the ADC_DATARECORDS_READ API*/
	public enum ADC_DATARECORDS
	{
		/// <summary>
		/// The DIFF values select the difference records instead of the raw sin or cos records.
		/// </summary>
		ADC_READ_REC_SIN      = 0,       // Read ADC sin data
		ADC_READ_REC_COS      = 1,       // Read ADC cos data
		ADC_READ_REC_SIN_DIFF = 2,       // Read ADC sin difference data
		ADC_READ_REC_COS_DIFF = 3        // Read ADC cos difference data
	}; 


    /*
    * POWER commands
    */
    public enum POWER_COMMANDS
    {
        /// <summary>
        /// The value selects whether the power command drives one channel or two.
        /// </summary>
        POWER_SINGLE_CHANNEL	= 0x00,
        POWER_DUAL_CHANNEL		= 0x01,
    };

    /*
    * Power States - On / Off
    */
    public enum ePOWER_STATES
    {
        /// <summary>
        /// The two hardware generations share codes. POWER_HW10_ON and POWER_HW21_ON5V are both
        /// 0x01, and both OFF members are 0x00. Parsing 0x01 gives one enum value, so ToString or a
        /// lookup cannot tell which generation was meant. A switch cannot list both names as
        /// separate cases.
        /// </summary>
        POWER_HW10_OFF			= 0x00, 
		POWER_HW10_ON			= 0x01,
		
		/// <summary>
		/// Codes 0x02 and 0x03 have a meaning only under the HW21 names.
		/// </summary>
		POWER_HW21_ON5V			= 0x01,
		POWER_HW21_ON3V3		= 0x02,
		POWER_HW21_ON1V8		= 0x03,
		POWER_HW21_OFF			= 0x00,

		/// <summary>
		/// Names the services use for the HW21 codes.
		/// </summary>
		Off						= 0x00,
		On_5V					= 0x01,
		On_3V3					= 0x02
    };

    /*
    * QUAD DEC commands
    */
    public enum QUAD_DECODER_COMMANDS
    {
        /// <summary>
        /// The values are sub-commands under FUNC_QUAD_DEC.
        /// </summary>
        FQUAD_DEC_CMD_OPEN_OP    = 0x00,
        FQUAD_DEC_CMD_GET_CNT      = 0x01,
        FQUAD_DEC_CMD_GET_ANGLE    = 0x02
    };

    /*
    * cJTAG commands
    */
    public enum cJTAG_COMMANDS
    {
        /// <summary>
        /// Only the first member is set explicitly, so the rest count up as 1 to 4. The _16
        /// variants are separate codes, not flags.
        /// </summary>
        IPOS_CMD_TEST_MODE = 0x00,
        IPOS_CMD_NVM_OP,
        IPOS_CMD_SRB_SFR_OP,
        IPOS_CMD_SRB_SFR_OP_16,
        IPOS_CMD_NVM_OP_16
    };
}
