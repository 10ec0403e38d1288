/*
 * Serializable version record that the version text fills from JSON.
 */
using System;

namespace BrivaTec.Framework.SoftwareVersion
{
    [Serializable]
    public class SoftwareVersion
    {
        public string Version;
        public int BuildNumber;
        public string Date;
    }
}
