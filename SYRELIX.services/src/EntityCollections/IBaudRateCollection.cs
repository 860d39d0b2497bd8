/*
 * Supplies the selectable baud rates as EnumIntPattern items.
 */
using System.Collections.Generic;
using SYRELIX.domain.CollectionPatterns;

namespace SYRELIX.services.EntityCollections
{
    public interface IBaudRateCollection
    {
        IEnumerable<EnumIntPattern> BaudRate { get; }
    }
}
