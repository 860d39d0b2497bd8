/*
 * Supplies the selectable I2C speeds as EnumIntPattern items.
 */
using System.Collections.Generic;
using SYRELIX.domain.CollectionPatterns;

namespace SYRELIX.services.EntityCollections
{
    public interface II2CSpeedCollection
    {
        IEnumerable<EnumIntPattern> I2CSpeed { get; }
    }
}
