/*
 * Checks that a register's hex value and its bit fields stay in step both ways. The fields decode
 * from the register, and a field edit re-encodes the register. A new memory value updates the
 * fields' memory values and leaves the edited value alone.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SYRELIX.infrastructure;
using Xunit;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The chip memory map: a register's hex value and its bit fields follow each other.
    /// </summary>
    public class InfrastructureTests
    {
        [Fact]
        public void RegisterValueAndItsBitFieldsFollowEachOther()
        {
            var pinSelect = new BitsRegisterViewModel("i2c_pin_sel", "", "0x0", "0x0", "ComboBox", "1", "false", new List<string> { "off", "on" });
            var prefix = new BitsRegisterViewModel("pfxa_set", "", "0x04", "0x07", "TextBox", "1", "false", null);
            var register = new RegisterViewModel("sysconf1", "0x09", "0051", "System configuration 1", "1", "false", "false",
                new ObservableCollection<BitsRegisterViewModel> { pinSelect, prefix }, 0);

            // Register value 0x51 is 0101 0001 in binary: bit 0 gives pinSelect 1, and bits 4 to 7
            // give prefix 5.
            Assert.Equal(9u, register.Address);
            Assert.Equal(1, pinSelect.Value);
            Assert.Equal(5, prefix.Value);

            var changed = new List<string>();
            register.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Writing 0xA into bits 4 to 7 and keeping bit 0 re-encodes the register as 0xA1, and
            // PropertyChanged is raised for Value.
            prefix.Value = 0xA;
            Assert.Equal("00A1", register.Value);
            Assert.Contains("Value", changed);

            // MemoryValue is held apart from Value: 0xF0 gives the memory values 0xF in bits 4 to
            // 7 and 0 in bit 0, while Value stays 00A1.
            register.MemoryValue = "00F0";
            Assert.Equal(0xF, prefix.MemoryValue);
            Assert.Equal(0, pinSelect.MemoryValue);
            Assert.Equal("00A1", register.Value);
        }
    }
}
