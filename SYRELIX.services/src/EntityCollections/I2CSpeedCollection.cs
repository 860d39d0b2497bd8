using System.Collections.Generic;
using SYRELIX.domain.CollectionPatterns;

namespace SYRELIX.services.EntityCollections
{
    /// <summary>
    /// The I2C bus speeds the user can choose, with the speed codes ZEvkitComm passes to the board
    /// (0 = 100 kHz, 1 = 400 kHz, 2 = 1 MHz, 3 = 3.4 MHz). Code 4, the 400 kHz analog setting, is
    /// chosen by the initialization itself and is not offered.
    /// </summary>
    public class I2CSpeedCollection : II2CSpeedCollection
    {
        private readonly List<EnumIntPattern> _i2CSpeed = new List<EnumIntPattern>
        {
            new EnumIntPattern { Index = 0, Value = 0, Description = "100 kHz" },
            new EnumIntPattern { Index = 1, Value = 1, Description = "400 kHz" },
            new EnumIntPattern { Index = 2, Value = 2, Description = "1 MHz" },
            new EnumIntPattern { Index = 3, Value = 3, Description = "3.4 MHz" }
        };

        public IEnumerable<EnumIntPattern> I2CSpeed
        {
            get { return _i2CSpeed; }
        }
    }
}
