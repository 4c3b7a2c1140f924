/*
 * Shared status for responses. Each instance gets a fresh Uid, and ToString prints it as
 * (Result,ErrorMessage,Uid).
 */
using System;

namespace RALRIRO.Licensing.Stdlib
{
    public abstract class ResponseBase
    {
        public Guid Uid { get; set; } = Guid.NewGuid();

        public LicensingResult Result { get; set; }

        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            return $"({Result},{ErrorMessage},{Uid})";
        }
    }
}
