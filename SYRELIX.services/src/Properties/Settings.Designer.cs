namespace SYRELIX.services.Properties {
    /// <summary>
    ///   Settings of the services: the folders of the chip profiles, firmware images and memory
    ///   dumps (relative, ending in a backslash, as file names are appended to them), the address
    ///   of the update list, the calibration limits in mV and the calibration register layout.
    ///   The register addresses are written so that their decimal digits spell the hexadecimal
    ///   address (42 stands for 0x42), the form the calibration wizards read them in. The first set
    ///   is the IPS2200's (its later register layout, as its chip profile has it), the set ending
    ///   in 2 that of the IPS2550 and RAA2P2551. LicenseHash
    ///   and UpdateBlackList are user-scoped and written at run time.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@".\Profiles\")]
        public string ProfilesFolder {
            get {
                return ((string)(this["ProfilesFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@".\Firmware\")]
        public string FirmwareFolder {
            get {
                return ((string)(this["FirmwareFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@".\MemoryDumps\")]
        public string MemoryDumpsFolder {
            get {
                return ((string)(this["MemoryDumpsFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"http://updates.example/java/PressureSensorsUpdate/EVK_INFO.xml")]
        public string UpdateListAddress {
            get {
                return ((string)(this["UpdateListAddress"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public int LicenseHash {
            get {
                return ((int)(this["LicenseHash"]));
            }
            set {
                this["LicenseHash"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" />")]
        public global::System.Collections.Specialized.StringCollection UpdateBlackList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["UpdateBlackList"]));
            }
            set {
                this["UpdateBlackList"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"2000")]
        public double IdealPkPk3v3 {
            get {
                return ((double)(this["IdealPkPk3v3"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"3000")]
        public double IdealPkPk5v0 {
            get {
                return ((double)(this["IdealPkPk5v0"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"3300")]
        public double MaxOutputSingleEnded3v3 {
            get {
                return ((double)(this["MaxOutputSingleEnded3v3"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"5000")]
        public double MaxOutputSingleEnded5v0 {
            get {
                return ((double)(this["MaxOutputSingleEnded5v0"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"1500")]
        public double ClippingOutput3v3 {
            get {
                return ((double)(this["ClippingOutput3v3"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"2400")]
        public double ClippingOutput5v0 {
            get {
                return ((double)(this["ClippingOutput5v0"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"2")]
        public ushort MasterGainAddressNVM {
            get {
                return ((ushort)(this["MasterGainAddressNVM"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"22")]
        public ushort MasterGainAddressSRB {
            get {
                return ((ushort)(this["MasterGainAddressSRB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"15")]
        public ushort MasterGainBitMask {
            get {
                return ((ushort)(this["MasterGainBitMask"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"15")]
        public ushort MasterGainMaxValue {
            get {
                return ((ushort)(this["MasterGainMaxValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public ushort MasterGainMinValue {
            get {
                return ((ushort)(this["MasterGainMinValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"6")]
        public ushort R1OffsetAddressNVM {
            get {
                return ((ushort)(this["R1OffsetAddressNVM"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"26")]
        public ushort R1OffsetAddressSRB {
            get {
                return ((ushort)(this["R1OffsetAddressSRB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"4")]
        public ushort R2OffsetAddressNVM {
            get {
                return ((ushort)(this["R2OffsetAddressNVM"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"24")]
        public ushort R2OffsetAddressSRB {
            get {
                return ((ushort)(this["R2OffsetAddressSRB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"64")]
        public ushort OffsetPolarityBitMask {
            get {
                return ((ushort)(this["OffsetPolarityBitMask"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"63")]
        public ushort OffsetValueBitMask {
            get {
                return ((ushort)(this["OffsetValueBitMask"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"63")]
        public ushort OffsetMaxValue {
            get {
                return ((ushort)(this["OffsetMaxValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public ushort OffsetMinValue {
            get {
                return ((ushort)(this["OffsetMinValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"127")]
        public ushort FineGainBitMask {
            get {
                return ((ushort)(this["FineGainBitMask"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"127")]
        public ushort FineGainMaxValue {
            get {
                return ((ushort)(this["FineGainMaxValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public ushort FineGainMinValue {
            get {
                return ((ushort)(this["FineGainMinValue"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"12")]
        public ushort R1GainAddressNVM {
            get {
                return ((ushort)(this["R1GainAddressNVM"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"32")]
        public ushort R1GainAddressSRB {
            get {
                return ((ushort)(this["R1GainAddressSRB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"13")]
        public ushort R2GainAddressNVM {
            get {
                return ((ushort)(this["R2GainAddressNVM"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"33")]
        public ushort R2GainAddressSRB {
            get {
                return ((ushort)(this["R2GainAddressSRB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"7")]
        public ushort TXCurrentAddressNVM {
            get {
                return ((ushort)(this["TXCurrentAddressNVM"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"27")]
        public ushort TXCurrentAddressSRB {
            get {
                return ((ushort)(this["TXCurrentAddressSRB"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"255")]
        public ushort TXCurrentBitMask {
            get {
                return ((ushort)(this["TXCurrentBitMask"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"2")]
        public ushort MasterGainAddressNVM2 {
            get {
                return ((ushort)(this["MasterGainAddressNVM2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"42")]
        public ushort MasterGainAddressSRB2 {
            get {
                return ((ushort)(this["MasterGainAddressSRB2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"127")]
        public ushort MasterGainBitMask2 {
            get {
                return ((ushort)(this["MasterGainBitMask2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"127")]
        public ushort MasterGainMaxValue2 {
            get {
                return ((ushort)(this["MasterGainMaxValue2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public ushort MasterGainMinValue2 {
            get {
                return ((ushort)(this["MasterGainMinValue2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"4")]
        public ushort R1OffsetAddressNVM2 {
            get {
                return ((ushort)(this["R1OffsetAddressNVM2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"44")]
        public ushort R1OffsetAddressSRB2 {
            get {
                return ((ushort)(this["R1OffsetAddressSRB2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"6")]
        public ushort R2OffsetAddressNVM2 {
            get {
                return ((ushort)(this["R2OffsetAddressNVM2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"46")]
        public ushort R2OffsetAddressSRB2 {
            get {
                return ((ushort)(this["R2OffsetAddressSRB2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"128")]
        public ushort OffsetPolarityBitMask2 {
            get {
                return ((ushort)(this["OffsetPolarityBitMask2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"127")]
        public ushort OffsetValueBitMask2 {
            get {
                return ((ushort)(this["OffsetValueBitMask2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"127")]
        public ushort OffsetMaxValue2 {
            get {
                return ((ushort)(this["OffsetMaxValue2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public ushort OffsetMinValue2 {
            get {
                return ((ushort)(this["OffsetMinValue2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"3")]
        public ushort R1GainAddressNVM2 {
            get {
                return ((ushort)(this["R1GainAddressNVM2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"43")]
        public ushort R1GainAddressSRB2 {
            get {
                return ((ushort)(this["R1GainAddressSRB2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"5")]
        public ushort R2GainAddressNVM2 {
            get {
                return ((ushort)(this["R2GainAddressNVM2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"45")]
        public ushort R2GainAddressSRB2 {
            get {
                return ((ushort)(this["R2GainAddressSRB2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"7")]
        public ushort TXCurrentAddressNVM2 {
            get {
                return ((ushort)(this["TXCurrentAddressNVM2"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"47")]
        public ushort TXCurrentAddressSRB2 {
            get {
                return ((ushort)(this["TXCurrentAddressSRB2"]));
            }
        }
    }
}
