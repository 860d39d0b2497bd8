namespace SYRELIX.services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Microsoft.Practices.Prism.Events;
    using SYRELIX.domain.Enums;
    using SYRELIX.infrastructure;
    using SYRELIX.infrastructure.wpf;
    using SYRELIX.services.Interfaces;

    /// <summary>
    /// Holds the chip description read from a profile (memory types with their registers and bit
    /// fields, configuration tabs, interfaces, status fields) and the memory image they carry, which
    /// is saved to and loaded from memory dump files.
    /// </summary>
    /// <remarks>
    /// Profile format (XML): a root <c>Chip</c> with the chip name <c>n</c> and the dual-module flag
    /// <c>dual</c>; <c>Communication/Interface n</c> per bus; <c>Tabs/Tab</c> (<c>n</c> number,
    /// <c>content</c>, <c>tooltip</c>); <c>StatusRegister/Field</c> (<c>n</c>, <c>value</c>); and one
    /// <c>Memory</c> per memory type, in memory-number order (<c>n</c>, <c>readOffset</c>,
    /// <c>writeOffset</c>), holding <c>Register</c> elements (<c>n</c>, <c>address</c>, <c>value</c>,
    /// <c>description</c>, <c>tab</c>, <c>readOnly</c>, <c>writeOnly</c>) with their <c>Bits</c>
    /// (<c>n</c>, <c>description</c>, <c>startBit</c>, <c>endBit</c>, <c>type</c>, <c>tab</c>,
    /// <c>readOnly</c>, and one <c>Option</c> text per field value). Numbers are hex text.
    /// </remarks>
    public class BoardMemoryService : IBoardMemoryService
    {
        #region ** fields
        private const char Separator = ';';
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILockedContentService _lockedContentService;
        private readonly IMessageService _messageService;
        private readonly IXmlReaderService _xmlReaderService;
        private readonly ObservableCollection<TabsViewModel> _readFileTabs = new ObservableCollection<TabsViewModel>();
        private readonly ObservableCollection<InterfaceViewModel> _readFileInterfaces = new ObservableCollection<InterfaceViewModel>();
        private readonly ObservableCollection<StatusRegisterFieldsViewModel> _statusRegisterFields = new ObservableCollection<StatusRegisterFieldsViewModel>();
        private bool _isDualModule;
        /// <summary>Path of the last profile read, named in saved dumps so a dump can be loaded without a connection.</summary>
        private string _readFilePath;
        #endregion

        #region ** ctor
        public BoardMemoryService(IEventAggregator eventAggregator, ILocalizationService localizationService,
            ILockedContentService lockedContentService, IMessageService messageService, IXmlReaderService xmlReaderService)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => localizationService, () => lockedContentService, () => messageService, () => xmlReaderService);

            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
            _lockedContentService = lockedContentService;
            _messageService = messageService;
            _xmlReaderService = xmlReaderService;
            ReadFileMemoryTypes = new ObservableCollection<MemoryTypeViewModel>();
        }
        #endregion

        #region ** properties
        public bool PropertyChangedLock { get; set; }

        public bool IsDualModule
        {
            get { return _isDualModule; }
        }

        /// <summary>
        /// Chip name of the profile read last; null before any profile.
        /// </summary>
        public string ReadFileName { get; set; }

        public ObservableCollection<MemoryTypeViewModel> ReadFileMemoryTypes { get; set; }

        public ObservableCollection<TabsViewModel> ReadFileTabs
        {
            get { return _readFileTabs; }
        }

        public ObservableCollection<InterfaceViewModel> ReadFileInterfaces
        {
            get { return _readFileInterfaces; }
        }

        public ObservableCollection<StatusRegisterFieldsViewModel> StatusRegisterFields
        {
            get { return _statusRegisterFields; }
        }

        /// <summary>
        /// The memory image as a dump file holds it: a line "Chip;name;profile path", then one line
        /// "memory;address;value" per register (address and value hex).
        /// </summary>
        public string MemoryDumpString
        {
            get
            {
                StringBuilder dump = new StringBuilder();
                dump.Append("Chip").Append(Separator).Append(ReadFileName).Append(Separator).Append(_readFilePath);
                foreach (MemoryTypeViewModel memoryType in ReadFileMemoryTypes)
                {
                    foreach (RegisterViewModel register in memoryType.Registers)
                    {
                        dump.AppendLine();
                        dump.Append(memoryType.Name).Append(Separator).Append(register.Address.ToString("X2"))
                            .Append(Separator).Append(register.Value);
                    }
                }
                return dump.ToString();
            }
        }
        #endregion

        #region ** chip description
        /// <summary>
        /// Reads a profile. The collections are refilled in place (screens keep references to them)
        /// only when the whole file parsed; otherwise they keep the previous description, the reason
        /// is logged and false is returned.
        /// </summary>
        public bool ReadTextFile(string filename)
        {
            XDocument document = _xmlReaderService.GetXml(filename);
            XElement chip = document == null ? null : document.Element("Chip");
            if (chip == null)
            {
                _messageService.ShowInformation("Chip description " + filename + " could not be read", SeverityEnum.LogEntry, true);
                return false;
            }

            string name;
            bool isDual;
            List<InterfaceViewModel> interfaces;
            List<TabsViewModel> tabs;
            List<StatusRegisterFieldsViewModel> statusFields;
            List<MemoryTypeViewModel> memoryTypes = new List<MemoryTypeViewModel>();
            try
            {
                name = chip.Attribute("n").Value;
                isDual = Convert.ToBoolean(chip.Attribute("dual").Value);
                interfaces = chip.Elements("Communication").Elements("Interface").Select(i => new InterfaceViewModel(Text(i, "n"))).ToList();
                tabs = chip.Elements("Tabs").Elements("Tab").Select(t => new TabsViewModel(Text(t, "n"), Text(t, "content"), Text(t, "tooltip"))).ToList();
                statusFields = chip.Elements("StatusRegister").Elements("Field").Select(f => new StatusRegisterFieldsViewModel(Text(f, "n"), Text(f, "value"))).ToList();
                foreach (XElement memory in chip.Elements("Memory"))
                {
                    int memoryIndex = memoryTypes.Count;
                    var registers = new ObservableCollection<RegisterViewModel>(memory.Elements("Register").Select(r =>
                        new RegisterViewModel(Text(r, "n"), Text(r, "address"), Text(r, "value", "0000"), Text(r, "description"), Text(r, "tab"),
                            Text(r, "readOnly"), Text(r, "writeOnly"),
                            new ObservableCollection<BitsRegisterViewModel>(r.Elements("Bits").Select(b =>
                                new BitsRegisterViewModel(Text(b, "n"), Text(b, "description"), Text(b, "startBit"), Text(b, "endBit"), Text(b, "type", "TextBox"),
                                    Text(b, "tab"), Text(b, "readOnly"), b.Elements("Option").Select(o => o.Value).ToList()))),
                            memoryIndex)));
                    memoryTypes.Add(new MemoryTypeViewModel(Text(memory, "n"), Hex(Text(memory, "readOffset")), Hex(Text(memory, "writeOffset")), registers));
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowInformation("Chip description " + filename + " is not valid: " + ex.Message, SeverityEnum.LogEntry, true);
                return false;
            }

            ReadFileName = name;
            _isDualModule = isDual;
            _readFilePath = filename;
            Refill(_readFileInterfaces, interfaces);
            Refill(_readFileTabs, tabs);
            Refill(_statusRegisterFields, statusFields);
            Refill(ReadFileMemoryTypes, memoryTypes);
            return true;
        }

        private static string Text(XElement element, string attribute, string missing = "")
        {
            XAttribute found = element.Attribute(attribute);
            return found == null ? missing : found.Value;
        }

        private static uint Hex(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            return text.Length == 0 ? 0 : uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        private static void Refill<T>(ObservableCollection<T> collection, IEnumerable<T> items)
        {
            collection.Clear();
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
        #endregion

        #region ** memory dumps
        /// <summary>
        /// Writes <see cref="MemoryDumpString"/> to the file. Returns "" on success, else the reason.
        /// </summary>
        public string SaveMemoryDump(string fileLocation)
        {
            if (ReadFileMemoryTypes.Count == 0)
            {
                return "No chip description is loaded";
            }
            try
            {
                File.WriteAllText(fileLocation, MemoryDumpString + Environment.NewLine);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Puts the values of a dump into the registers' Value (MemoryValue keeps what the chip
        /// holds, so a following memory write sends them). A dump of another chip first reads the
        /// profile it names. Nothing is changed unless every line fits the description. Returns ""
        /// on success, else the reason.
        /// </summary>
        public string LoadMemoryDump(string fileLocation)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileLocation).Where(l => l.Trim().Length > 0).ToArray();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            string[] header = lines.Length == 0 ? new string[0] : lines[0].Split(Separator);
            if (header.Length < 3 || header[0] != "Chip")
            {
                return "Not a memory dump file";
            }
            if (header[1] != ReadFileName && !ReadTextFile(header[2]))
            {
                return "The chip description " + header[2] + " of the dump could not be read";
            }

            var values = new List<KeyValuePair<RegisterViewModel, string>>();
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split(Separator);
                uint address, value;
                MemoryTypeViewModel memoryType = cells.Length == 3 ? ReadFileMemoryTypes.FirstOrDefault(m => m.Name == cells[0]) : null;
                RegisterViewModel register = null;
                if (memoryType != null && uint.TryParse(cells[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address)
                    && uint.TryParse(cells[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) && value <= 0xFFFF)
                {
                    register = memoryType.Registers.FirstOrDefault(r => r.Address == address);
                }
                if (register == null)
                {
                    return "Line " + (i + 1) + " does not match the chip description: " + lines[i];
                }
                values.Add(new KeyValuePair<RegisterViewModel, string>(register, cells[2].ToUpperInvariant()));
            }

            PropertyChangedLock = true;
            foreach (var pair in values)
            {
                pair.Key.Value = pair.Value;
            }
            PropertyChangedLock = false;
            return "";
        }
        #endregion

        #region ** checksum
        /// <summary>
        /// CRC over the register values of memory type 0 (NVM/FTP) as the chip's checksum word at
        /// 0x10 stores it: the customer space is the words below 0x10, the rest the words above it.
        /// The bus carries 11 bits per word, so the checksum is a CRC-11 (polynomial 0x385, start
        /// value 0x01A, 11 bits per word, most significant first). The profile read for the
        /// product revision gives the layout, so the revision selects nothing further here.
        /// </summary>
        public UInt16 GetMemoryCRC2551(bool isCustomerSpace = true, uint ProductRevision = 0)
        {
            int crc = 0x01A;
            if (ReadFileMemoryTypes.Count == 0)
            {
                return (UInt16)crc;
            }
            foreach (RegisterViewModel register in ReadFileMemoryTypes[0].Registers)
            {
                if (isCustomerSpace ? register.Address >= 0x10 : register.Address <= 0x10)
                {
                    continue;
                }
                uint word;
                uint.TryParse(register.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out word);
                for (int bit = 10; bit >= 0; bit--)
                {
                    int feedback = ((crc >> 10) ^ (int)(word >> bit)) & 1;
                    crc = (crc << 1) & 0x7FF;
                    if (feedback != 0)
                    {
                        crc ^= 0x385;
                    }
                }
            }
            return (UInt16)crc;
        }
        #endregion
    }
}
