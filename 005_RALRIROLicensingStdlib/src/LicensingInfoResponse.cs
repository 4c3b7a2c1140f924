/*
 * Describes the running service: its host machine and account, versions, build, start time and
 * folders, the library version, and the database processor type and address.
 */
using System;

namespace RALRIRO.Licensing.Stdlib
{
    public sealed class LicensingInfoResponse : ResponseBase
    {
        public string ServerMachine { get; set; }
        public string ServerAccount { get; set; }

        public string ServiceVersion { get; set; }
        public string ServiceFileVersion { get; set; }
        public string ServiceBuild { get; set; }
        public DateTime ServiceStartTime { get; set; }
        public string ServiceRootDirectory { get; set; }
        public string ServiceTempFolder { get; set; }

        public string LibraryVersion { get; set; }

        public string DatabaseProcessorType { get; set; }
        public string DatabaseAddress { get; set; }

        /// <summary>
        /// Prints only this class's eleven fields in declaration order. Unlike the Add responses it
        /// omits base.ToString(), so Result, ErrorMessage and Uid are not shown.
        /// </summary>
        public override string ToString()
        {
            return
                $"({ServerMachine},{ServerAccount},{ServiceVersion},{ServiceFileVersion},{ServiceBuild},{ServiceStartTime},{ServiceRootDirectory},{ServiceTempFolder},{LibraryVersion},{DatabaseProcessorType},{DatabaseAddress})";
        }
    }
}
