/*
 * Defines two 512-byte binary records and the constants that fix their layout: MSDWriteBlock can
 * be read from or written to a FileStream, and MSDReadBlock can be parsed from one. Each Read or
 * Write call goes through the fields in declaration order, using BinaryReader or BinaryWriter,
 * which encode multi-byte values little-endian, so field order here is the wire order. Sizes for
 * the variable-length arrays come from the MSD constants, which also list status codes, command
 * codes and measurement modes. SentBlock is a small holder with three header bytes and a
 * three-byte payload.
 */
using System;
using System.IO;
using SYRELIX.services.Interfaces;

namespace SYRELIX.services
{
        /// <summary>
        /// Record whose fields add up to 4+1+443+58+1+1+2+2 = 512 bytes, equal to MSD.SECTOR_SIZE;
        /// reordering or resizing any field shifts every later one.
        /// </summary>
        internal class MSDWriteBlock
        {
            public uint    m_u32SENT_FrameTimeout;                             /* = 4 bytes (cFrameTimeout)               */
            public byte    m_u8SENT_StatNibbleNum;                             /* = 1 byte  (cStatNibbleNum)              */
            public byte[]  m_u8Reserved;                                       /* reserved; = 443 bytes                   */
            public byte[]  m_u8CommandInData;                                  /* = 58 bytes                              */
            public byte    m_u8CommandLen;                                     /* = 1 byte                                */
            public byte    m_u8CommandHandle;                                  /* = 1 byte                                */
            public ushort  m_u16Command;                                       /* = 2 bytes                               */
            public ushort  m_u16CRC_CCITT;                                     /* = 2 bytes                               */
            /* total is 512 bytes  */
            public void Read(FileStream file)
            {
                // Reading starts at the stream's current position and advances it by the bytes
                // consumed, so the caller must place the stream at the record's start.
                var reader      = new BinaryReader(file);
                {
                    // ReadUInt32, ReadByte and ReadUInt16 throw EndOfStreamException if the stream
                    // ends before enough bytes are available.
                    m_u32SENT_FrameTimeout      = reader.ReadUInt32();
                    m_u8SENT_StatNibbleNum      = reader.ReadByte();
                    // ReadBytes returns a shorter array instead of throwing when the stream ends
                    // early, so a truncated file can leave this array under 443 bytes.
                    m_u8Reserved                = reader.ReadBytes(MSD.MSDCOMM_WRITECTL_BULKSIZE);
                    // The 58 data bytes plus length, handle, 2-byte command and 2-byte CRC give
                    // 58+1+1+2+2 = 64, matching MSD.MSDCOMM_COMMANDSIZE.
                    m_u8CommandInData           = reader.ReadBytes(MSD.MSDCOMM_INDATASIZE);
                    m_u8CommandLen              = reader.ReadByte();
                    m_u8CommandHandle           = reader.ReadByte();
                    m_u16Command                = reader.ReadUInt16();
                    m_u16CRC_CCITT              = reader.ReadUInt16();
                }
            }

            /// <summary>
            /// Writes the fields in the same order Read consumes them, so a record read and written
            /// back keeps its layout.
            /// </summary>
            public void Write(FileStream file)
            {
                // Writing starts at the stream's current position.
                var writer = new BinaryWriter(file);
                {
                    writer.Write(m_u32SENT_FrameTimeout);
                    writer.Write(m_u8SENT_StatNibbleNum);
                    // Writes the arrays at whatever length they have, so the record stays 512
                    // bytes only if m_u8Reserved holds 443 bytes and m_u8CommandInData holds 58; a
                    // null array makes BinaryWriter throw.
                    writer.Write(m_u8Reserved);
                    writer.Write(m_u8CommandInData);
                    writer.Write(m_u8CommandLen);
                    writer.Write(m_u8CommandHandle);
                    writer.Write(m_u16Command);
                    writer.Write(m_u16CRC_CCITT);
                }
            }
        };


        /// <summary>
        /// Record whose fields add up to 24 bytes of header, 406 reserved, 6 bytes of last-command
        /// status, 1+63 response bytes and 12 bytes of identity data, 512 in total.
        /// </summary>
        internal class MSDReadBlock
        {
            public uint    m_u32TimerClock;                                    /* = 4 bytes (timer counter, increments at 1 us).           */
            public uint    m_u32SENTtimestamp_i;                               /* = 4 bytes                                                */
            public ushort  m_u16SENTReserved;                                  /* = 2 bytes                                                */
            public ushort  m_u16SENT_Buf_i;                                    /* = 2 bytes                                                */
            public uint    m_u32ReadDat_i;                                     /* = 4 bytes                                                */
            public ushort  m_u32MeasureStatus;                                 /* = 2 bytes measurement status                             */
            public ushort  m_u16PWMperiod;                                     /* = 2 bytes pwm in us : cPwmPeriod                         */
            public uint    m_u32OWI_errors;                                    /* = 4 bytes number of OWI errors                           */
            public byte[]  m_u8Reserved;                                       /* reserved; = 406 bytes                                    */
            public byte    m_u8LastCommandLen;                                 /* = 1 byte  length of last received command                */
            public byte    m_u8LastCommandHandle;                              /* = 1 byte  counter of executed commands                   */
            public ushort  m_u16LastCommand;                                   /* = 2 bytes                                                */
            public ushort  m_u16MSDCOMMStatus;                                 /* = 2 bytes                                                */
            public byte    m_u8ResponseLen;                                    /* = 1 byte  length of last command response data (response)*/
            public byte[]  m_u8ResponseData;                                   /* = 63 bytes of data (response)                            */
            public byte[]  m_u8DeviceRole;                                     /* = 4 bytes  read ID characters HL:3->1 (prglib::cEVChipId)*/
            public uint    m_u32DeviceID;                                      /* = 4 bytes measured and valid ASIC ID */
            public uint    m_u32FWRevision;                                    /* = 4 bytes Software Version Number */
            /* total 512 bytes */
            public void Read(FileStream file)
            {
                // Reading starts at the stream's current position and consumes 512 bytes when the
                // stream holds enough data.
                var reader          = new BinaryReader(file);
                {
                    m_u32TimerClock         = reader.ReadUInt32();
                    m_u32SENTtimestamp_i    = reader.ReadUInt32();
                    m_u16SENTReserved       = reader.ReadUInt16();
                    m_u16SENT_Buf_i         = reader.ReadUInt16();
                    m_u32ReadDat_i          = reader.ReadUInt32();
                    // Read as 2 bytes with ReadUInt16, matching the field's ushort type.
                    m_u32MeasureStatus      = reader.ReadUInt16();
                    m_u16PWMperiod          = reader.ReadUInt16();
                    m_u32OWI_errors         = reader.ReadUInt32();
                    // After the 24-byte header the 406 reserved bytes end at offset 430, where the
                    // last-command fields begin.
                    m_u8Reserved            = reader.ReadBytes(MSD.MSDCOMM_READCTL_BULKSIZE);
                    m_u8LastCommandLen      = reader.ReadByte();
                    m_u8LastCommandHandle   = reader.ReadByte();
                    m_u16LastCommand        = reader.ReadUInt16();
                    m_u16MSDCOMMStatus      = reader.ReadUInt16();
                    m_u8ResponseLen         = reader.ReadByte();
                    // Response bytes are always read at the full 63; m_u8ResponseLen, read just
                    // before, is stored separately and does not limit this read.
                    m_u8ResponseData        = reader.ReadBytes(MSD.MSDCOMM_OUTDATASIZE);
                    // Four raw bytes kept as an array, not combined into a number.
                    m_u8DeviceRole          = reader.ReadBytes(4);
                    m_u32DeviceID           = reader.ReadUInt32();
                    m_u32FWRevision         = reader.ReadUInt32();
                }
            }
        };

        /// <summary>
        /// Holder with three single-byte fields and a three-element data array.
        /// </summary>
        public class SentBlock
        {
            public byte len;
            public byte cnt;
            public byte crc;
            public byte[] data;

            /// <summary>
            /// Sets every field and array element to zero.
            /// </summary>
            public SentBlock()
            {
                this.len = 0;
                this.cnt = 0;
                this.crc = 0;
                this.data = new byte[3];
                this.data[0] = 0;
                this.data[1] = 0;
                this.data[2] = 0;
            }
        };

        /// <summary>
        /// Layout sizes, status codes, command codes and measurement modes used with the two block
        /// records.
        /// </summary>
        public class MSD
        {
            public const int     MSDCOMM_READCTL_CONFIGWEN      = 0xAA;        /*  1B:10101010b  3 sec == Configuration write enable      */
            /// <summary>
            /// 64 is the 58 input data bytes plus six bytes of length, handle, command and CRC in
            /// the write block.
            /// </summary>
            public const int     MSDCOMM_COMMANDSIZE            = 64;          /* =  6B command | cmd-length | crc | index | handle | stat| */
            public const int     MSDCOMM_INDATASIZE             = 58;
            /// <summary>
            /// Both block records are laid out to exactly this size.
            /// </summary>
            public const int     SECTOR_SIZE                    = 512;
            /// <summary>
            /// Reserved span of the write block: 512 minus the 69 bytes of its other fields.
            /// </summary>
            public const int     MSDCOMM_WRITECTL_BULKSIZE      = 443;
            public const int     MSDCOMM_OUTDATASIZE            = 63;
            /// <summary>
            /// Reserved span of the read block: 512 minus the 106 bytes of its other fields.
            /// </summary>
            public const int     MSDCOMM_READCTL_BULKSIZE       = 406;

            /// <summary>
            /// Status values, compared against values of the same width as
            /// MSDReadBlock.m_u16MSDCOMMStatus.
            /// </summary>
            public const UInt16  MSDCOMM_STATUS_IDLE            = 0x0000;
            public const UInt16  MSDCOMM_STATUS_COMPLETED       = 0x0001;
            public const UInt16  MSDCOMM_STATUS_PENDING         = 0x0002;
            public const UInt16  MSDCOMM_STATUS_BUSY            = 0x0003;
            public const UInt16  MSDCOMM_STATUS_NACK            = 0x0004;
            public const UInt16  MSDCOMM_STATUS_CRCERR          = 0x0005;
            public const UInt16  MSDCOMM_STATUS_VCOMPENDING     = 0x0010;
            public const UInt16  MSDCOMM_STATUS_VCOMBUSY        = 0x0012;

            /// <summary>
            /// Command codes, sized to fit the 2-byte command fields of the block records.
            /// </summary>
            public const UInt16  MSDCOMM_NOP                    = 0x0000;
            public const UInt16  MSDCOMM_CLEARSTATUS            = 0x0006;
            public const UInt16  MSDCOMM_I2CXFER                = 0x0010;
            public const UInt16  MSDCOMM_OWIXFER                = 0x0110;
            public const UInt16  MSDCOMM_USETWINPART            = 0x1002;
            public const UInt16  MSDCOMM_EVKITSETSIGN           = 0xA93C;
            public const UInt16  MSDCOMM_EVKITGETSIGN           = 0x9AC3;
            public const UInt16  MSDCOMM_SSCVCOM                = 0x5500;
            public const UInt16  MSDCOMM_CONFIGWEN              = 0x44AA;
            public const UInt16  MSDCOMM_CONFIGLOCK             = 0x4400;

            /// <summary>
            /// Measurement modes numbered 0 through 5.
            /// </summary>
            public const UInt16  MEASURE_SENT                   = 0x0000;
            public const UInt16  MEASURE_PWM                    = 0x0001;
            public const UInt16  MEASURE_ANALOG                 = 0x0002;
            public const UInt16  MEASURE_PWMIDLE                = 0x0003;
            public const UInt16  MEASURE_IDLE                   = 0x0004;
            public const UInt16  MEASURE_SENTIDLE               = 0x0005;

            /// <summary>
            /// FileOptions has no named member with this value, so the raw flag is cast into the
            /// enum type.
            /// </summary>
            public const FileOptions  FileFlagNoBuffering       = (System.IO.FileOptions)0x20000000;
        };
}
