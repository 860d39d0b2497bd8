/*
 * Plain record for one entry of the update list. Its public setters and parameterless constructor
 * suit XmlSerializer.
 */
using System;
using System.Collections.Generic;

namespace SYRELIX.services
{
    public class UpdateInfo
    {
        public int Id { get; set; }

        public string NewVersion { get; set; }

        public string Source { get; set; }

        public List<string> Infos { get; set; }

        public DateTime ReleaseDate { get; set; }

        public UpdateInfo()
        {
        }
    }
}
