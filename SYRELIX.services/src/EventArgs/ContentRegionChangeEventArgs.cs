/*
 * Carries the description of one content region as an immutable event payload: RAM and NVM address
 * ranges, a hex index, a page-state start bit, a validation bit index, a name and an id. The
 * constructor sets every value once.
 */
using System;

namespace SYRELIX.services.EventArgs
{
    public class ContentRegionChangeEventArgs : System.EventArgs
    {
       public int RamStartAddress { get; private set; }
       public int RamEndAddress { get; private set; }
       public int NvmStartAddress { get; private set; }
       public int NvmEndAddress { get; private set; }
       public string HexIndex { get; private set; }
       public int PageStateStartBit { get; private set; }
       public int ValidationBitIndex { get; private set; }
       public string Name { get; private set; }
       public int Id { get; private set; }

        /// <summary>
        /// Copies each argument into its property without any check, so start and end order and
        /// null strings reach subscribers unchanged.
        /// </summary>
        public ContentRegionChangeEventArgs(int ramStartAddress, int ramEndAddress, int nvmStartAddress,int nvmEndAddress, string hexIndex, int pageStateStartBit, int validationBitIndex, string name, int id)
        {
          RamStartAddress = ramStartAddress;
          RamEndAddress = ramEndAddress;
          NvmStartAddress = nvmStartAddress;
          NvmEndAddress = nvmEndAddress;
          HexIndex = hexIndex;
          PageStateStartBit = pageStateStartBit;
          ValidationBitIndex = validationBitIndex;
          Name = name;
          Id = id;
        }
    }
}
