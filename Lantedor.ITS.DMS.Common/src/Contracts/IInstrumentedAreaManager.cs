namespace Lantedor.ITS.DMS.Common.Contracts
{
    using Lantedor.ITS.DMS.Common.Models;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Separates a fetch step from lookups of InstrumentedAreaModel values by Guid and from
    /// enumeration of all of them.
    /// </summary>
    public interface IInstrumentedAreaManager
    {
        void FetchInstrumentedAreas();

        InstrumentedAreaModel GetInstrumentedArea(Guid instrumentedArea);

        IEnumerable<InstrumentedAreaModel> GetInstrumentedAreas();
    }
}
