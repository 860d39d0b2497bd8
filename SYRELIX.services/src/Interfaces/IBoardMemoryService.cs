/*
 * Contract for the board's memory model. It reads a text file and exposes memory types, tabs,
 * interfaces and status register fields as observable collections. It loads and saves memory dumps
 * by file location. It also gives a 16-bit CRC for customer or other space, for a product
 * revision.
 */
using System;
using System.Collections.ObjectModel;

using SYRELIX.domain;
using SYRELIX.infrastructure;

namespace SYRELIX.services.Interfaces
{
    public interface IBoardMemoryService
    {
        bool ReadTextFile(String filename);

        bool PropertyChangedLock { get; set; }

        bool IsDualModule { get; }

        String LoadMemoryDump(string fileLocation);
        String SaveMemoryDump(string fileLocation);
        String ReadFileName { set; get; }
        String MemoryDumpString { get; }

        UInt16 GetMemoryCRC2551(bool isCustomerSpace = true, uint ProductRevision = 0);
                
        ObservableCollection<MemoryTypeViewModel> ReadFileMemoryTypes { get; set; }
        ObservableCollection<TabsViewModel> ReadFileTabs { get; }
        ObservableCollection<InterfaceViewModel> ReadFileInterfaces { get; }
        ObservableCollection<StatusRegisterFieldsViewModel> StatusRegisterFields { get; }
    }
}
