using System;
using System.Collections.Generic;

namespace ReceivedKeyProcessorApp.Services
{
    // value-equality record for one KEK slot's ordered set of validity windows.
    public sealed record IffKekSlot(
        int Slot,
        string Label,
        IReadOnlyList<IffKekWindow> Windows)
    {
        // Effective of Windows[0], or null when there are no windows.
        public DateTime? FirstEffective => Windows.Count > 0 ? Windows[0].Effective : null;
    }
}
